// AdsManager.cs imports this namespace and uses nothing from it.
namespace DradaVia.Audio
{
}
