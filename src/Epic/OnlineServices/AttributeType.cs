/*
 * Gathers shared types: attribute value kinds, native library settings, external account kinds,
 * login status, and the interfaces that callback info types implement on the managed and native
 * sides.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices
{
	public enum AttributeType
	{
		Boolean = 0,
		Int64 = 1,
		Double = 2,
		String = 3
	}

	public static class Config
	{
		public const string LibraryName = "EOSSDK-Win32-Shipping";
		public const CallingConvention LibraryCallingConvention = CallingConvention.Cdecl;
	}

	public enum ExternalAccountType
	{
		Epic = 0,
		Steam = 1,
		Psn = 2,
		Xbl = 3,
		Discord = 4,
		Gog = 5,
		Nintendo = 6,
		Uplay = 7,
		Openid = 8,
		Apple = 9,
		Google = 10,
		Oculus = 11,
		Itchio = 12,
		Amazon = 13
	}

	internal interface ICallbackInfo
	{
		object ClientData { get; }
		/// <summary>
		/// Returns a nullable Result, so an implementer may yield no code at all.
		/// </summary>
		Result? GetResultCode();
	}

	internal interface ICallbackInfoInternal
	{
		IntPtr ClientDataAddress { get; }
	}

	public interface ISettable
	{
		void Set(object other);
	}

	public enum LoginStatus
	{
		NotLoggedIn = 0,
		UsingLocalProfile = 1,
		LoggedIn = 2
	}
}
