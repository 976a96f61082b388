using System;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace CALLENOR.IntegrationLibrary.SQL
{
    /// <summary>
    /// Type of authentication used to connect with database.
    /// </summary>
    public enum AuthType
    {
        /// <summary>
        /// Windows NT authorisation 
        /// </summary>
        Domain = 1,

        /// <summary>
        /// SQL Server authorisation 
        /// </summary>
        SQL = 2
    }
}
