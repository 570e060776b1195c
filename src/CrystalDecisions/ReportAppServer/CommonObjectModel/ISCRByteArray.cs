namespace CrystalDecisions.ReportAppServer.CommonObjectModel {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// KindName=ISCRByteArray, FullName=CrystalDecisions.ReportAppServer.CommonObjectModel.ISCRByteArray
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("F3744886-4E8B-11D3-916E-00902741EE7C")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute("F3744886-4E8B-11D3-916E-00902741EE7C", "CrystalDecisions.ReportAppServer.CommonObjectModel.ISCRByteArray")]
    public interface ISCRByteArray {
        
        /// <summary>
        /// SUPPORTS CRYSTAL INTERNALS.
        /// DISPID=7
        /// SlotNo=6
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void Save([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FilePath, [System.Runtime.InteropServices.InAttribute()] bool OverwriteExisting= false);
    }
}
