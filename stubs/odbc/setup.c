/* Stand-in for the setup routines of the ODBC drivers "Timberline Data" and
 * "SQL Server Native Client 11.0", which can't be had here. unixODBC's SQLConfigDataSource calls
 * ConfigDSN, which adds the DSN with its driver and attributes to odbc.ini, or removes it.
 * There is no driver behind it: nothing connects through these DSNs. */
#include <stdio.h>
#include <string.h>

typedef int BOOL;
typedef unsigned short WORD;
#define ODBC_REMOVE_DSN 3

BOOL SQLWriteDSNToIni(const char *dsn, const char *driver);
BOOL SQLRemoveDSNFromIni(const char *dsn);
BOOL SQLWritePrivateProfileString(const char *section, const char *entry, const char *value, const char *file);

/* attributes: "key=value" pairs, each ended by NUL, the list by an empty pair. */
BOOL ConfigDSN(void *hwnd, WORD request, const char *driver, const char *attributes)
{
    char dsn[256] = "", key[256];
    const char *pair, *eq;

    for (pair = attributes; pair && *pair; pair += strlen(pair) + 1)
        if (strncmp(pair, "DSN=", 4) == 0)
            snprintf(dsn, sizeof dsn, "%s", pair + 4);
    if (!*dsn)
        return 0;
    if (request == ODBC_REMOVE_DSN)
        return SQLRemoveDSNFromIni(dsn);
    if (!SQLWriteDSNToIni(dsn, driver))
        return 0;
    for (pair = attributes; *pair; pair += strlen(pair) + 1) {
        eq = strchr(pair, '=');
        if (!eq || strncmp(pair, "DSN=", 4) == 0)
            continue;
        snprintf(key, sizeof key, "%.*s", (int)(eq - pair), pair);
        if (!SQLWritePrivateProfileString(dsn, key, eq + 1, "odbc.ini"))
            return 0;
    }
    return 1;
}
