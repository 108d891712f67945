/*
 * Two memberless types; the tests use a CefHijack instance only as an object to hold.
 */
namespace CefDependency
{
	public interface IRequest
	{
	}

	public class CefHijack
	{
	}
}
