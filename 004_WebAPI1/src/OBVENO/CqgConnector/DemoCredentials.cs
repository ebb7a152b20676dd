/*
 * Holds five strings describing a demo account: first name, last name, email, login and password.
 * The properties are plain get/set wrappers over private fields, with no validation, defaults or
 * null checks. The class can also render all five values as one comma-separated line.
 */
namespace OBVENO.CqgConnector
{
    public class DemoCredentials
    {
        private string firstName;
        private string lastName;
        private string email;
        private string login;
        private string password;

        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                lastName = value;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// Joins the five properties in the fixed order FirstName, LastName, Email, Login,
        /// Password, with no escaping. string.Format renders a null argument as an empty string, so
        /// an instance with only Login = "x" yields ",,,x,".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4}", FirstName, LastName, Email, Login, Password);
        }
    }
}
