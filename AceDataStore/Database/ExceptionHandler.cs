/*
 * Callback type for an exception, with an optional handle typed as object and a database kind that
 * defaults to CATALOG.
 */
using System;
using System.Security.Cryptography;

namespace Autodesk.Electrical.Database
{
    public delegate void ExceptionHandler(Exception ex,
                                            object hWnd = null,
                                            AceDbType dbType = AceDbType.CATALOG);
}
