/*
 * Holds a set of demo account details as five settable strings. ToString writes all five in
 * declared order, separated by spaces, inside a DemoCredentials( ... ) wrapper.
 */
namespace Obveno.CqgConnector
{
    public class DemoCredentials
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public override string ToString()
        {
            object[] obj = { FirstName, LastName, Email, Login, Password };
            return string.Format("DemoCredentials( {0} {1} {2} {3} {4} ) ", obj);
        }
    }
}
