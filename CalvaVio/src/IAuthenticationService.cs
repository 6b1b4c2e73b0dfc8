/*
 * Declares one read-write Credentials property that implementations store and return.
 */
namespace CalvaVio
{
    public interface IAuthenticationService
    {
        Credentials Credentials { get; set; }
    }
}
