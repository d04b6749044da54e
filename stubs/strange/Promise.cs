// Stands in for StrangeIoC: the promise namespace, which the code names in a using but never calls into.
namespace strange.extensions.promise.api
{
	public interface IPromise
	{
	}
}
