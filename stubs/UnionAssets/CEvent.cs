// Stand-in for the UnionAssets FLE event object: what a data event handler receives. The game's
// handlers read nothing from it.
namespace UnionAssets.FLE
{
	public class CEvent
	{
	}
}
