namespace Sage.Business.Reporting {
    /// <summary>
    ///    Represents the enum DatabaseConnectionType
    /// </summary>
    internal enum DatabaseConnectionType {
        
        /// <summary>
        ///    Represents the enum member ODBC
        /// </summary>
        ODBC = 0,
        
        /// <summary>
        ///    Represents the enum member SQL
        /// </summary>
        SQL = 1,
        
        /// <summary>
        ///    Represents the enum member SQLODBC
        /// </summary>
        SQLODBC = 2,
        
        /// <summary>
        ///    Represents the enum member Unknown
        /// </summary>
        Unknown = 3,
        
        /// <summary>
        ///    Represents the enum member BestChance
        /// </summary>
        BestChance = 4,
    }
}
