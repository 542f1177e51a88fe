/*
 * Keeps a username, password and application id as public static fields that any code can read or
 * overwrite.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Sample
{
    class ConfigClass
    {

        #region "Variables"
        /// <summary>
        /// These fields are not readonly, so a runtime assignment changes them everywhere.
        /// </summary>
        public static string Username = "UserTest";
        public static string Password = "<PASSWORD>";
        public static string AppId = "<APP_ID>";
        #endregion
    }
}
