// Stand-in for the namespace Weltador.Fnd.Extensibility of the maker's Foundation access provider:
// the object model's Resource.cs names it in a using but calls nothing in it, so it holds no members.
namespace Weltador.Fnd.Extensibility
{
	internal static class NamespaceMarker
	{
	}
}
