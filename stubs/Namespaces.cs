// Namespaces that the game's files import but take nothing from. A namespace exists only with a
// type in it, so each holds one.

namespace Advanced
{
	internal static class Namespace
	{
	}
}

namespace Braveland.ArmyData
{
	internal static class Namespace
	{
	}
}

namespace HSCore
{
	internal static class Namespace
	{
	}
}

namespace LanneRex
{
	internal static class Namespace
	{
	}
}

namespace PixelPizza
{
	internal static class Namespace
	{
	}
}

namespace PPTech.GeometryUtils
{
	internal static class Namespace
	{
	}
}
