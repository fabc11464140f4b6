// Stand-in for the enums of the product's common library, which can't be had here.
// Only the members the validator names; 0 is a plain user, no function key and an unset URL.

namespace Selsatia.Common.Core.Enum
{
	public enum UserType
	{
		System = 1,
		Admin = 2
	}

	public enum FunctionKeysEnum
	{
		NO_KEY
	}
}

namespace Common.Menu
{
	public enum UrlModeType
	{
		UNSET,
		CUSTOM
	}
}
