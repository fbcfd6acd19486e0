using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace AdminStudio.Utilities.Provider.Reg.OfflineRegistry
{
    /// <summary>
    /// Provides native methods to work with the offline registry.
    /// https://msdn.microsoft.com/en-us/library/windows/hardware/ff565886(v=vs.85).aspx
    /// </summary>
    public static class ORNative
    {
        #region DLL Import - offreg.dll

        /// <summary>
        /// Every import below binds to offreg.dll, so none of them runs against the live registry;
        /// each works only on hive files opened through OROpenHive.
        /// </summary>
        private const string OffRegDll = "offreg.dll";

        /// <summary>
        /// The path is marshalled as a UTF-16 string. The handle this returns is the hive root and
        /// must be released with ORCloseHive, not ORCloseKey.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult OROpenHive(string path, out IntPtr rootKeyHandle);

        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult ORCloseHive(IntPtr rootKeyHandle);

        /// <summary>
        /// No CharSet is given here because the function takes only a handle and no strings.
        /// </summary>
        [DllImport(OffRegDll)]
        private static extern WinResult ORCloseKey(IntPtr hKey);

        /// <summary>
        /// lpcchName is in and out. It goes in as the capacity of lpName in characters, including
        /// the null, and comes back as the length written. Callers must reset it before each call.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult OREnumKey(IntPtr hKey, uint dwIndex, StringBuilder lpName, ref uint lpcchName, StringBuilder lpClass, IntPtr lpcchClass,
            IntPtr lpftLastWriteTime);

        /// <summary>
        /// This overload returns the type through an out parameter and the byte count by ref. A
        /// caller can pass IntPtr.Zero for lpData with lpcbData set to 0 to learn the size first,
        /// then allocate and call again.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult OREnumValue(IntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcchValueName, out RegValueType lpType, IntPtr lpData,
            ref uint lpcbData);

        /// <summary>
        /// This overload takes raw pointers for the type, data and size, so the caller can pass
        /// IntPtr.Zero for any of them and read only the value name.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult OREnumValue(IntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcchValueName, IntPtr lpType, IntPtr lpData,
            IntPtr lpcbData);

        /// <summary>
        /// EntryPoint maps this name onto ORGetValue. Two managed signatures can then share the one
        /// native export: this one passes the size by ref, and the next one passes it as a raw
        /// pointer.
        /// </summary>
        [DllImport(OffRegDll, EntryPoint = "ORGetValue", CharSet = CharSet.Unicode)]
        private static extern WinResult GetValue(IntPtr hKey, string lpSubKey, string lpValue, out RegValueType pdwType, IntPtr pvData, ref uint pcbData);

        /// <summary>
        /// Passing pcbData as an IntPtr lets the caller pass IntPtr.Zero when the size is not
        /// wanted. pvData must then be IntPtr.Zero too, because the buffer length would be unknown.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult ORGetValue(IntPtr hKey, string lpSubKey, string lpValue, out RegValueType pdwType, IntPtr pvData, IntPtr pcbData);

        /// <summary>
        /// A handle returned on success must be released with ORCloseKey, or it stays open until
        /// the hive is closed.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult OROpenKey(IntPtr hKey, string lpSubKeyName, out IntPtr phkResult);

        /// <summary>
        /// Every count is passed by ref, so the caller must supply initialised variables even for
        /// outputs it ignores. The maximum lengths come back in bytes, not characters.
        /// </summary>
        [DllImport(OffRegDll, CharSet = CharSet.Unicode)]
        private static extern WinResult ORQueryInfoKey(IntPtr hKey, StringBuilder lpClass, ref uint lpcchClass, ref uint lpcSubKeys, ref uint lpcbMaxSubKeyLen,
            ref uint lpcbMaxClassLen, ref uint lpcValues, ref uint lpcbMaxValueNameLen, ref uint lpcbMaxValueLen, ref uint lpcbSecurityDescriptor,
            ref System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime);

        #endregion

        #region Wrappers

        /// <summary>
        /// Opens the specified offline registry hive.
        /// </summary>
        /// <param name="path">The path to the hive to open.</param>
        /// <param name="rootKeyHandle">Returns the root key of the loaded hive.</param>
        /// <returns>Returns zero if the function succeeds; a nonzero error code defined in Winerror.h otherwise.</returns>
        public static WinResult OpenRegHive(string path, out IntPtr rootKeyHandle)
        {
            // rootKeyHandle is only meaningful when the result is success. The caller owns it and
            // must pass it to CloseRegHive.
            return OROpenHive(path, out rootKeyHandle);
        }

        /// <summary>
        /// Closes the handle and commits all changes to files on disk.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/ff564900(v=vs.85).aspx
        /// </summary>
        /// <param name="rootKeyHandle">A handle to the root key. This handle is returned by ORCreateHive and ORLoadHive.</param>
        /// <returns>Returns ERROR_SUCCESS if successful.</returns>
        public static WinResult CloseRegHive(IntPtr rootKeyHandle)
        {
            // Close any keys opened under this hive before calling this. After this call the root
            // handle, and every key opened through it, must not be used again.
            return ORCloseHive(rootKeyHandle);
        }

        /// <summary>
        /// Releases a handle to the offline registry.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/ff564899.aspx
        /// </summary>
        /// <param name="hKey">A handle to the offline registry key to be released. This handle is returned by ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey.</param>
        /// <returns>ERROR_SUCCESS if successful; otherwise, returns an error code. </returns>
        public static WinResult CloseRegKey(IntPtr hKey)
        {
            return ORCloseKey(hKey);
        }

        /// <summary>
        /// Enumerates the subkeys of the specified open offline registry key so you can obtain information about the subkeys. Only one level of the hierarchy is enumerated.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923174.aspx
        /// </summary>
        /// <param name="hKey">Handle to the offline registry key to be enumerated. This handle is returned by the ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey function. The handle must have been opened with KEY_READ permissions. ORENUM does not cache registry keys and some inconsistency within enumerated results could occur if other processes are concurrently modifying the enumerated keys.</param>
        /// <param name="dwIndex">The index of the subkey to retrieve. ORENUM does not cache registry keys and some inconsistency within enumerated results could occur if other processes are concurrently modifying the enumerated keys.</param>
        /// <param name="lpName">A buffer that receives the name of the subkey. This value is a null-terminated Unicode string.</param>
        /// <param name="lpcchName">The size of the buffer pointed to by the lpName parameter, in chars. This size should include the terminating null character. If the buffer specified by lpName parameter is not large enough to hold the data, the function will write as much as can fit in the buffer. If this is the case, *lpcchName returns the number of chars copied from the buffer, excluding the terminating null character.</param>
        /// <param name="lpClass">This parameter is not used; specify NULL.</param>
        /// <param name="lpcchClass">This parameter is not used; specify NULL.</param>
        /// <param name="lpftLastWriteTime">This parameter is not used; specify NULL.</param>
        /// <returns>
        /// ERROR_SUCCESS: The operation succeeded.
        /// ERROR_NO_MORE_ITEMS: The specified index is greater than the number of subkeys present below hKey. No more items to enumerate.
        /// ERROR_INVALID_HANDLE: The operation failed as the specified key handle is invalid or not of the expected type.
        /// </returns>
        public static WinResult EnumKey(IntPtr hKey, uint dwIndex, StringBuilder lpName, ref uint lpcchName, StringBuilder lpClass, IntPtr lpcchClass, IntPtr lpftLastWriteTime)
        {
            // The loop over dwIndex should stop when ERROR_NO_MORE_ITEMS is returned. lpcchName
            // must be reset to the buffer capacity on every iteration, because each call shrinks
            // it to the length written.
            return OREnumKey(hKey, dwIndex, lpName, ref lpcchName, lpClass, lpcchClass, lpftLastWriteTime);
        }

        /// <summary>
        /// Enumerates the values for the specified open offline registry key. This API can be used to enumerate values of type REG_SZ, REG_DWORD, or REG_BINARY.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923176.aspx
        /// </summary>
        /// <param name="hKey">Handle to the offline registry key to be enumerated. This handle is returned by the ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey function. The handle must have been opened with KEY_READ permissions. ORENUMVALUE does not cache registry keys and some inconsistency within enumerated results could occur if other processes are concurrently modifying the enumerated keys.</param>
        /// <param name="dwIndex">The index of the value to retrieve. ORENUMVALUE does not reverse. This means that if indices 0, 2 and 3 are specified, the function will only enumerate values for indices 0 and 2, and will stop when it reaches index 3. ORENUMVALUE does not cache registry keys and some inconsistency within enumerated results could occur if other processes are concurrently modifying the enumerated keys.</param>
        /// <param name="lpValueName">A buffer that receives the name of the value, as a null-terminated Unicode string.</param>
        /// <param name="lpcchValueName">The size of the buffer pointed to by the lpValueName parameter, in chars. This size should include the terminating null character. If the buffer specified by lpValueName parameter is not large enough to hold the data, the function will write as much as can fit in the buffer. In this case, *lpcchValueName returns the number of chars copied from the buffer, excluding the terminating null character.</param>
        /// <param name="lpType">The value type. Returns one of the possible types listed in the RegValueType Enum.</param>
        /// <param name="lpData">A buffer that receives the data for the value entry.</param>
        /// <param name="lpcbData">The size of the buffer pointed to by the lpData parameter, in bytes. The ORENUMVALUE function sets this parameter to the size of the data in the buffer pointed to by lpData.</param>
        /// <returns>
        /// ERROR_SUCCESS: The operation succeeded.
        /// ERROR_NO_MORE_ITEMS: The specified index is greater than the number of values present below hKey. No more items to enumerate.
        /// ERROR_INVALID_HANDLE: The operation failed as the specified key handle is invalid or not of the expected type.
        /// </returns>
        public static WinResult EnumRegValue(IntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcchValueName, out RegValueType lpType, IntPtr lpData,
            ref uint lpcbData)
        {
            // lpcbData is both an input and an output. On return it holds the byte size of the
            // data, which for a REG_SZ value includes the terminating null.
            return OREnumValue(hKey, dwIndex, lpValueName, ref lpcchValueName, out lpType, lpData, ref lpcbData);
        }

        /// <summary>
        /// Enumerates the values for the specified open offline registry key. This API can be used to enumerate values of type REG_SZ, REG_DWORD, or REG_BINARY.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923176.aspx
        /// </summary>
        /// <param name="hKey">Handle to the offline registry key to be enumerated. This handle is returned by the ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey function. The handle must have been opened with KEY_READ permissions. ORENUMVALUE does not cache registry keys and some inconsistency within enumerated results could occur if other processes are concurrently modifying the enumerated keys.</param>
        /// <param name="dwIndex">The index of the value to retrieve. ORENUMVALUE does not reverse. This means that if indices 0, 2 and 3 are specified, the function will only enumerate values for indices 0 and 2, and will stop when it reaches index 3. ORENUMVALUE does not cache registry keys and some inconsistency within enumerated results could occur if other processes are concurrently modifying the enumerated keys.</param>
        /// <param name="lpValueName">A buffer that receives the name of the value, as a null-terminated Unicode string.</param>
        /// <param name="lpcchValueName">The size of the buffer pointed to by the lpValueName parameter, in chars. This size should include the terminating null character. If the buffer specified by lpValueName parameter is not large enough to hold the data, the function will write as much as can fit in the buffer. In this case, *lpcchValueName returns the number of chars copied from the buffer, excluding the terminating null character.</param>
        /// <param name="lpType">A pointer to a buffer that receives a number representing the type of data stored in the value entry. The type numbers are defined in Winnt.h. Specify NULL if you do not need the data type code.</param>
        /// <param name="lpData">A pointer to a buffer that receives the data for the value entry. Specify NULL if you do not need the data.</param>
        /// <param name="lpcbData">A pointer to a variable that specifies the size of the buffer pointed to by the lpData parameter, in bytes. When the function returns, the variable contains the size of the data copied to lpData. Specify NULL if you do not need the size of the data.</param>
        /// <returns>
        /// ERROR_SUCCESS: The operation succeeded.
        /// ERROR_NO_MORE_ITEMS: The specified index is greater than the number of values present below hKey. No more items to enumerate.
        /// ERROR_INVALID_HANDLE: The operation failed as the specified key handle is invalid or not of the expected type.
        /// </returns>
        public static WinResult ORRegEnumValue(IntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcchValueName, IntPtr lpType, IntPtr lpData,
            IntPtr lpcbData)
        {
            // The same native export as EnumRegValue, reached through the overload that accepts
            // null pointers.
            return OREnumValue(hKey, dwIndex, lpValueName, ref lpcchValueName, lpType, lpData, lpcbData);
        }

        /// <summary>
        /// Retrieves the type and data for the specified value name associated with an open offline registry key.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923178.aspx
        /// </summary>
        /// <param name="hKey">A handle to an open registry key. This handle is returned by the ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey function.</param>
        /// <param name="lpSubKey">The registry sub-key to be queried.</param>
        /// <param name="lpValue">The registry value name to be queried.</param>
        /// <param name="pdwType">A pointer to a variable that receives a code indicating the type of data stored in the value entry. The type numbers are defined in Winnt.h.</param>
        /// <param name="pvData">A pointer to a buffer that receives the data for the value entry.</param>
        /// <param name="pcbData">A pointer to a variable that specifies the size of the buffer pointed to by the lpData parameter, in bytes. When the function returns, the variable contains the size of the data copied to lpData.</param>
        /// <returns>Returns ERROR_SUCCESS if successful, otherwise returns an error code.</returns>
        public static WinResult GetRegValue(IntPtr hKey, string lpSubKey, string lpValue, out RegValueType pdwType, IntPtr pvData, ref uint pcbData)
        {
            // When pvData is IntPtr.Zero, pcbData receives the size that is needed. This lets the
            // caller use two calls: one to learn the size and one to fetch the data.
            return GetValue(hKey, lpSubKey, lpValue, out pdwType, pvData, ref pcbData);
        }

        /// <summary>
        /// Retrieves the type and data for the specified value name associated with an open offline registry key.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923178.aspx
        /// </summary>
        /// <param name="hKey">A handle to an open registry key. This handle is returned by the ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey function.</param>
        /// <param name="lpSubKey">The registry sub-key to be queried.</param>
        /// <param name="lpValue">The registry value name to be queried.</param>
        /// <param name="pdwType">A pointer to a buffer that receives a code indicating the type of data stored in the value entry. The type numbers are defined in Winnt.h. Specify NULL if you do not need the data type.</param>
        /// <param name="pvData">A pointer to a buffer that receives the data for the value entry. Specify NULL if you do not need the data.</param>
        /// <param name="pcbData">A pointer to a variable that specifies the size of the buffer pointed to by the lpData parameter, in bytes. When the function returns, the variable contains the size of the data copied to lpData. Specify NULL if you do not need the size of the data.</param>
        /// <returns>Returns ERROR_SUCCESS if successful, otherwise returns an error code.</returns>
        public static WinResult GetORValue(IntPtr hKey, string lpSubKey, string lpValue, out RegValueType pdwType, IntPtr pvData, IntPtr pcbData)
        {
            // pcbData must point to unmanaged memory holding the buffer size, or be IntPtr.Zero
            // when pvData is also IntPtr.Zero.
            return ORGetValue(hKey, lpSubKey, lpValue, out pdwType, pvData, pcbData);
        }

        /// <summary>
        /// Opens the specified offline registry key.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923183.aspx
        /// </summary>
        /// <param name="hKey">A handle to an open key. This handle is returned by the ORCreateKey, ORCreateHive, ORLoadHive, or OROpenKey function.</param>
        /// <param name="lpSubKeyName">The name of the subkey to be opened.</param>
        /// <param name="phkResult">A pointer to a location that receives a handle to the opened key. If the return value indicates success, this value has been filled in with the opened key.</param>
        /// <returns>Returns ERROR_SUCCESS if successful.</returns>
        public static WinResult OpenRegKey(IntPtr hKey, string lpSubKeyName, out IntPtr phkResult)
        {
            // lpSubKeyName is relative to hKey. phkResult must be closed with CloseRegKey.
            return OROpenKey(hKey, lpSubKeyName, out phkResult);
        }

        /// <summary>
        /// Retrieves information about the specified offline registry key.
        /// https://msdn.microsoft.com/en-us/library/windows/hardware/dn923186.aspx
        /// </summary>
        /// <param name="hKey">A handle to the registry key.</param>
        /// <param name="lpClass">A pointer to a buffer that receives the key's class name. This parameter is not used; specify NULL.</param>
        /// <param name="lpcchClass">A pointer to a variable that specifies the size of the buffer pointed to by the lpClass parameter. This parameter is not used; specify NULL.</param>
        /// <param name="lpcSubKeys">A pointer to a variable that receives the number of subkeys that are contained by the specified key.</param>
        /// <param name="lpcbMaxSubKeyLen">A pointer to a variable that receives the size of the key's subkey with the longest name, in bytes, not including the terminating null character. If the key has no subkeys, the value of this parameter is zero.</param>
        /// <param name="lpcbMaxClassLen">A pointer to a variable that receives the size of the longest string that specifies a subkey class, in bytes, not including the terminating null character. This parameter is not used; specify NULL.</param>
        /// <param name="lpcValues">A pointer to a variable that receives the number of values that are associated with the key.</param>
        /// <param name="lpcbMaxValueNameLen">A pointer to a variable that receives the size of the key's longest value name, in bytes, not including the terminating null character. If the key has no values, the value of this parameter is zero.</param>
        /// <param name="lpcbMaxValueLen">A pointer to a variable that receives the size of the longest data component among the key's values, in bytes. If the key has no values, the value of this parameter is zero.</param>
        /// <param name="lpcbSecurityDescriptor">A pointer to a variable that receives the size of the key's security descriptor, in bytes.</param>
        /// <param name="lpftLastWriteTime">A pointer to a FILETIME structure that receives the key's last write time. This parameter is not used; specify NULL.</param>
        public static WinResult QueryInfoRegKey(IntPtr hKey, StringBuilder lpClass, ref uint lpcchClass, ref uint lpcSubKeys, ref uint lpcbMaxSubKeyLen,
            ref uint lpcbMaxClassLen, ref uint lpcValues, ref uint lpcbMaxValueNameLen, ref uint lpcbMaxValueLen, ref uint lpcbSecurityDescriptor,
            ref System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime)
        {
            // The class and last-write-time arguments are passed straight through. Callers size
            // their enumeration buffers from lpcbMaxSubKeyLen and lpcbMaxValueNameLen, which are
            // byte counts, so halve them for characters and add one for the null.
            return ORQueryInfoKey(hKey, lpClass, ref lpcchClass, ref lpcSubKeys, ref lpcbMaxSubKeyLen,
                ref lpcbMaxClassLen, ref lpcValues, ref lpcbMaxValueNameLen, ref lpcbMaxValueLen, ref lpcbSecurityDescriptor,
                ref lpftLastWriteTime);
        }

        #endregion
    }
}
