/*
 * Finds the account that runs a process through Win32 calls: a query token is opened from the
 * process handle, the token's user SID is copied out, turned into a string, back into bytes, and
 * looked up as domain and name. ExGetUserByPID drives this path with up to three attempts and
 * falls back to "Unknown"; the other public methods wrap it for a given or the current process.
 * Unmanaged memory is freed by the step that owns it: the token buffer in ProcessTokenToSid, the
 * copied SID in ExGetUserByPID, the converted SID in GetSidFromString.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Quaretix.Utils
{
	static public class ProcessInfo
	{
		//constants
		const int TOKEN_QUERY = 0x00000008;
		const int ERROR_NO_MORE_ITEMS = 259;
		//datastructures
		private struct _SID_AND_ATTRIBUTES
		{
			public IntPtr Sid;        // Handle to portable security identifier
			public int Attributes;    // Attribute of the sid
		}

		private struct TOKEN_USER
		{
			public _SID_AND_ATTRIBUTES User;
		}

		enum SID_NAME_USE
		{
			SidTypeUser = 1,
			SidTypeGroup,
			SidTypeDomain,
			SidTypeAlias,
			SidTypeWellKnownGroup,
			SidTypeDeletedAccount,
			SidTypeInvalid,
			SidTypeUnknown,
			SidTypeComputer
		}

		enum TOKEN_INFORMATION_CLASS
		{
			TokenUser = 1,
			TokenGroups,
			TokenPrivileges,
			TokenOwner,
			TokenPrimaryGroup,
			TokenDefaultDacl,
			TokenSource,
			TokenType,
			TokenImpersonationLevel,
			TokenStatistics,
			TokenRestrictedSids,
			TokenSessionId
		}
		/// <summary>
		/// Reads TokenUser into a fixed 256-byte buffer; if the data needs more,
		/// GetTokenInformation fails and false is returned with SID left zero.
		/// </summary>
		static private bool ProcessTokenToSid(IntPtr token, out IntPtr SID)
		{
			int InfoLength = 256;
			TOKEN_USER TokenUser;
			IntPtr InfoBuffer = Marshal.AllocHGlobal(InfoLength);
			bool Result = false;
			SID = IntPtr.Zero;
			try
			{
				Result = GetTokenInformation
				(token, TOKEN_INFORMATION_CLASS.TokenUser, InfoBuffer, InfoLength, ref InfoLength);
				if (Result)
				{
					TokenUser = (TOKEN_USER)Marshal.PtrToStructure(InfoBuffer, typeof(TOKEN_USER));
					// the SID lies in InfoBuffer, freed below: hand on a copy, which the caller frees with Marshal.FreeHGlobal
					byte[] sidBytes = new byte[GetLengthSid(TokenUser.User.Sid)];
					Marshal.Copy(TokenUser.User.Sid, sidBytes, 0, sidBytes.Length);
					SID = Marshal.AllocHGlobal(sidBytes.Length);
					Marshal.Copy(sidBytes, 0, SID, sidBytes.Length);
				}
				return Result;
			}
			catch (Exception)
			{
				// nothing to do
				return false;
			}
			finally
			{
				Marshal.FreeHGlobal(InfoBuffer);
			}
		}

		/// <summary>
		/// pToken is passed to OpenProcessToken as a process handle; the query token it opens is
		/// closed once the SID has been read.
		/// </summary>
		static public bool DumpUserInfo(IntPtr pToken, out IntPtr SID)
		{
			IntPtr lToken = IntPtr.Zero;
			bool Result = false;
			SID = IntPtr.Zero;
			try
			{
				if (OpenProcessToken(pToken, TOKEN_QUERY, ref lToken) == true)
				{
					Result = ProcessTokenToSid(lToken, out SID);
					_ = CloseHandle(lToken);
				}
				return Result;
			}
			catch (Exception)
			{
				return false;
			}
		}

		[DllImport("kernel32")]
		static extern bool CloseHandle(IntPtr handle);

		[DllImport("kernel32")]
		static extern IntPtr LocalFree(IntPtr hMem);

		[DllImport("advapi32")]
		static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

		[DllImport("advapi32", CharSet = CharSet.Auto)]
		static extern bool GetTokenInformation(IntPtr hToken,
			TOKEN_INFORMATION_CLASS tokenInfoClass, IntPtr TokenInformation, int tokeInfoLength, ref int reqLength);

		[DllImport("advapi32", CharSet = CharSet.Auto)]
		static extern bool ConvertSidToStringSid
					(IntPtr pSID, [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

		[DllImport("advapi32", CharSet = CharSet.Auto)]
		static extern bool ConvertStringSidToSid(
			[In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid, ref IntPtr pSID);

		[DllImport("advapi32.dll")]
		static extern uint GetLengthSid
					(IntPtr pSid);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern bool LookupAccountSid(
						string lpSystemName,
						[MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
						StringBuilder lpName,
						ref uint cchName,
						StringBuilder ReferencedDomainName,
						ref uint cchReferencedDomainName,
						out SID_NAME_USE peUse);

		/// <summary>
		/// Turns a string SID back into bytes for LookupAccountSid; the system-allocated SID is
		/// copied into a managed array and released with LocalFree, and a failed conversion throws
		/// the last Win32 error.
		/// </summary>
		static private byte[] GetSidFromString(string stringSid)
		{
			IntPtr pSid = IntPtr.Zero;
			if (ConvertStringSidToSid(stringSid, ref pSid) == false)
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			try
			{
				int size = (int)GetLengthSid(pSid);
				byte[] result = new byte[size];
				Marshal.Copy(pSid, result, 0, size);
				return result;
			}
			finally
			{
				// free memory
				_ = LocalFree(pSid);
			}
		}

		/// <summary>
		/// Calls LookupAccountSid first with empty builders; on error 122 it has written the needed
		/// lengths into cchName and cchReferencedDomainName, the builders grow to them and the
		/// lookup runs again. On any other failure domain and name stay empty.
		/// </summary>
		static private void GetNameFromSID(string sid, out string domain, out string name)
		{
			domain = string.Empty;
			name = string.Empty;
			StringBuilder lpName = new();
			uint cchName = (uint)lpName.Capacity;

			StringBuilder ReferencedDomainName = new();
			uint cchReferencedDomainName = (uint)ReferencedDomainName.Capacity;
			SID_NAME_USE peUse;
			byte[] sidbis = GetSidFromString(sid);
			int errcode = 0;
			if (LookupAccountSid(
					null,
					sidbis,
					lpName,
					ref cchName,
					ReferencedDomainName,
					ref cchReferencedDomainName,
					out peUse) == false)
			{
				errcode = Marshal.GetLastWin32Error();
				if (errcode == 122)
				{
					//  Buffer for names is too small.
					lpName.EnsureCapacity((int)cchName);
					ReferencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
					errcode = 0;
					if (LookupAccountSid(
							null,
							sidbis,
							lpName,
							ref cchName,
							ReferencedDomainName,
							ref cchReferencedDomainName,
							out peUse) == false)
					{
						errcode = Marshal.GetLastWin32Error();
					}
				}
			}
			if (errcode == 0)
			{
				domain = ReferencedDomainName.ToString();
				name = lpName.ToString();
			}
		}
		static public void ExGetUserByPID(Process process, out string domain, out string name)
		{
			name = domain = string.Empty;
			string ssid = string.Empty;
			IntPtr pSid = IntPtr.Zero;
			const int retrycount = 3;
			int retry = retrycount;
			int errcode = -1;
			// Up to three tries: a false DumpUserInfo uses one up, while an exception ends the
			// loop unless the recorded error code is 0, in which case it yields with Sleep(0) and
			// tries again.
			while (retry > 0)
			{
				try
				{
					if (DumpUserInfo(process.Handle, out pSid))
					{
						try
						{
							if (ConvertSidToStringSid(pSid, ref ssid) == false)
							{
								errcode = Marshal.GetLastWin32Error();
								throw new Exception(new Win32Exception(errcode).Message);
							}
						}
						finally
						{
							// Frees the SID copy from ProcessTokenToSid even when the string
							// conversion throws.
							Marshal.FreeHGlobal(pSid);
							pSid = IntPtr.Zero;
						}
						// A failed lookup here still returns, leaving empty strings rather than
						// "Unknown".
						GetNameFromSID(ssid, out domain, out name);
						return;
					}
					retry--;
				}
				catch (Exception)
				{
					if (errcode == 0)
					{
						// try again
						Thread.Sleep(0);
						retry--;
						errcode = -1;
					}
					else
					{
						retry = 0;
					}
				}
			}
			name = domain = "Unknown";
		}

		static public string ExGetUserNameByPID(Process process)
		{
			ExGetUserByPID(process, out string domain, out string name);
			// Gives "Unknown\Unknown" when no SID was read, or a lone backslash when the name
			// lookup failed.
			return domain + "\\" + name;
		}

		static public string ExGetUserNameByCurrentProcess()
		{
			Process impProcess = Process.GetCurrentProcess();
			return ExGetUserNameByPID(impProcess);
		}

		static public string ExGetCurrentProcessFileName()
		{
			Process impProcess = Process.GetCurrentProcess();
			return impProcess.Modules[0].FileName;
		}
	}
}
