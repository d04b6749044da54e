/*
 * Pairs a pocketing context with a shop bundle.
 */
namespace Zennolia
{
    public interface IBundleContext
    {
        PocketingContext pocketingContext { get; }
        Shell.ShopBundle shopBundle { get; }
    }
}
