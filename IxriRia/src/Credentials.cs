/*
 * Holds a username and password as two public fields, both set by the constructor.
 */
using System;
namespace IxriRia
{
    public class Credentials
    {
        public String Username;
        public String Password;
        public Credentials(String Username, String Password)
        {
            this.Username = Username;
            this.Password = Password;
        }
    }
}
