/*
 * First name, last name and email for a request; each starts empty, not null.
 */
namespace OBVENO.Types
{
    public class CQGRequestParam
    {
        public string FirstName = string.Empty;

        public string LastName = string.Empty;

        public string Email = string.Empty;
    }
}
