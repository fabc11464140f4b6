// Stand-in for the password rules of the product's common library, which can't be had here:
// a password needs at least 8 characters and must not contain the user name.
using System;

namespace Selsatia.Common.Core
{
	/// <summary>
	/// Results above IncorretPasswordLen pass.
	/// </summary>
	public enum PasswordInvalidReason
	{
		PasswordContainsUserName,
		IncorretPasswordLen,
		Valid
	}

	public interface IPasswordValidator
	{
		PasswordInvalidReason Validate(string password, string userName);
	}

	public class PasswordValidator : IPasswordValidator
	{
		private const int MinimumLength = 8;

		public PasswordInvalidReason Validate(string password, string userName)
		{
			password = password ?? "";
			if (password.Length < MinimumLength)
			{
				return PasswordInvalidReason.IncorretPasswordLen;
			}
			if (password.IndexOf(userName, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return PasswordInvalidReason.PasswordContainsUserName;
			}
			return PasswordInvalidReason.Valid;
		}
	}
}
