using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AdminStudio.Utilities
{
	/// <summary>
	/// Reads the headers of a Portable Executable file: the MS-DOS stub, the COFF file header, the
	/// optional header and the section table. A file that cannot be read, or that has no "MZ" stub
	/// pointing at a "PE\0\0" signature, gives IsPEHeaderValid false and everything else false or
	/// empty.
	/// </summary>
	public class PeHeaderReader
	{
		const ushort IMAGE_DOS_SIGNATURE = 0x5A4D;      // "MZ"
		const uint IMAGE_NT_SIGNATURE = 0x00004550;     // "PE\0\0"
		const ushort IMAGE_NT_OPTIONAL_HDR32_MAGIC = 0x10b;
		const ushort IMAGE_NT_OPTIONAL_HDR64_MAGIC = 0x20b;
		const ushort IMAGE_FILE_EXECUTABLE_IMAGE = 0x0002;
		const ushort IMAGE_FILE_16BIT_MACHINE = 0x0040;
		const ushort IMAGE_FILE_32BIT_MACHINE = 0x0100;
		const ushort IMAGE_FILE_SYSTEM = 0x1000;
		const ushort IMAGE_SUBSYSTEM_NATIVE = 1;
		const ushort IMAGE_DLLCHARACTERISTICS_TERMINAL_SERVER_AWARE = 0x8000;

		/// <summary>One entry of the section table; Section is the 8-byte name, padded with '\0'.</summary>
		public struct IMAGE_SECTION_HEADER
		{
			public string Section;
			public uint VirtualSize;
			public uint VirtualAddress;
			public uint SizeOfRawData;
			public uint PointerToRawData;
			public uint Characteristics;
		}

		public bool IsPEHeaderValid { get; private set; }
		public bool IsExecutableImage { get; private set; }
		public bool Is64Bit { get; private set; }
		public bool Is32Bit { get; private set; }
		public bool Is16Bit { get; private set; }
		/// <summary>A kernel-mode image: native subsystem, or marked as a system file.</summary>
		public bool IsDriver { get; private set; }
		/// <summary>The image exports DllRegisterServer, so it registers itself (regsvr32).</summary>
		public bool IsSelfRegistering { get; private set; }
		public bool IsTSAware { get; private set; }
		public IMAGE_SECTION_HEADER[] ImageSectionHeaders { get; private set; } = new IMAGE_SECTION_HEADER[0];

		public PeHeaderReader(string filePath)
		{
			try
			{
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (var reader = new BinaryReader(stream))
				{
					Read(stream, reader);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				Logger.Logging.logger.DebugFormat("PeHeaderReader: {0} could not be read: {1}", filePath, e.Message);
				IsPEHeaderValid = false;
			}
		}

		private void Read(Stream stream, BinaryReader reader)
		{
			if (stream.Length < 0x40 || reader.ReadUInt16() != IMAGE_DOS_SIGNATURE)
				return;
			stream.Seek(0x3C, SeekOrigin.Begin);
			uint peOffset = reader.ReadUInt32();
			if (peOffset + 24 > stream.Length)
				return;
			stream.Seek(peOffset, SeekOrigin.Begin);
			if (reader.ReadUInt32() != IMAGE_NT_SIGNATURE)
				return;

			// COFF file header
			reader.ReadUInt16();                                // Machine
			ushort numberOfSections = reader.ReadUInt16();
			reader.ReadBytes(12);                               // TimeDateStamp, PointerToSymbolTable, NumberOfSymbols
			ushort sizeOfOptionalHeader = reader.ReadUInt16();
			ushort characteristics = reader.ReadUInt16();
			long optionalHeaderStart = stream.Position;

			ushort magic = sizeOfOptionalHeader >= 2 ? reader.ReadUInt16() : (ushort)0;
			IsPEHeaderValid = true;
			IsExecutableImage = (characteristics & IMAGE_FILE_EXECUTABLE_IMAGE) != 0;
			Is64Bit = magic == IMAGE_NT_OPTIONAL_HDR64_MAGIC;
			Is32Bit = magic == IMAGE_NT_OPTIONAL_HDR32_MAGIC || (characteristics & IMAGE_FILE_32BIT_MACHINE) != 0;
			Is16Bit = (characteristics & IMAGE_FILE_16BIT_MACHINE) != 0;

			// Subsystem and DllCharacteristics sit at the same place in both optional header
			// formats; the data directories (the first is the export table) follow the
			// format-specific fields.
			uint exportRva = 0, exportSize = 0;
			if (sizeOfOptionalHeader >= 72)
			{
				stream.Seek(optionalHeaderStart + 68, SeekOrigin.Begin);
				ushort subsystem = reader.ReadUInt16();
				ushort dllCharacteristics = reader.ReadUInt16();
				IsDriver = subsystem == IMAGE_SUBSYSTEM_NATIVE || (characteristics & IMAGE_FILE_SYSTEM) != 0;
				IsTSAware = (dllCharacteristics & IMAGE_DLLCHARACTERISTICS_TERMINAL_SERVER_AWARE) != 0;
				int directories = Is64Bit ? 112 : 96;
				if (sizeOfOptionalHeader >= directories + 8)
				{
					stream.Seek(optionalHeaderStart + directories, SeekOrigin.Begin);
					exportRva = reader.ReadUInt32();
					exportSize = reader.ReadUInt32();
				}
			}

			// The section table follows the optional header, 40 bytes an entry.
			stream.Seek(optionalHeaderStart + sizeOfOptionalHeader, SeekOrigin.Begin);
			var sections = new IMAGE_SECTION_HEADER[numberOfSections];
			for (int i = 0; i < numberOfSections; i++)
			{
				if (stream.Position + 40 > stream.Length)
				{
					Array.Resize(ref sections, i);
					break;
				}
				sections[i].Section = Encoding.ASCII.GetString(reader.ReadBytes(8));
				sections[i].VirtualSize = reader.ReadUInt32();
				sections[i].VirtualAddress = reader.ReadUInt32();
				sections[i].SizeOfRawData = reader.ReadUInt32();
				sections[i].PointerToRawData = reader.ReadUInt32();
				reader.ReadBytes(12);                           // relocation and line-number pointers and counts
				sections[i].Characteristics = reader.ReadUInt32();
			}
			ImageSectionHeaders = sections;

			if (exportRva != 0 && exportSize != 0)
				IsSelfRegistering = ExportNames(stream, reader, exportRva).Contains("DllRegisterServer");
		}

		/// <summary>The names in the export directory at the given address.</summary>
		private List<string> ExportNames(Stream stream, BinaryReader reader, uint exportRva)
		{
			var names = new List<string>();
			long directory = VirtualAddressToFileOffset(exportRva);
			if (directory + 40 > stream.Length)
				return names;
			stream.Seek(directory + 24, SeekOrigin.Begin);
			uint numberOfNames = reader.ReadUInt32();
			reader.ReadUInt32();                                // AddressOfFunctions
			long nameTable = VirtualAddressToFileOffset(reader.ReadUInt32());
			for (uint i = 0; i < numberOfNames && nameTable + 4 * (i + 1) <= stream.Length; i++)
			{
				stream.Seek(nameTable + 4 * i, SeekOrigin.Begin);
				long name = VirtualAddressToFileOffset(reader.ReadUInt32());
				if (name >= stream.Length)
					continue;
				stream.Seek(name, SeekOrigin.Begin);
				var text = new StringBuilder();
				int c;
				while (text.Length < 256 && (c = stream.ReadByte()) > 0)
					text.Append((char)c);
				names.Add(text.ToString());
			}
			return names;
		}

		/// <summary>
		/// Maps a relative virtual address to its offset in the file through the section that
		/// holds it; an address in no section is returned unchanged (it lies in the headers).
		/// </summary>
		public uint VirtualAddressToFileOffset(uint virtualAddress)
		{
			foreach (var section in ImageSectionHeaders)
			{
				uint size = Math.Max(section.VirtualSize, section.SizeOfRawData);
				if (virtualAddress >= section.VirtualAddress && virtualAddress < section.VirtualAddress + size)
					return virtualAddress - section.VirtualAddress + section.PointerToRawData;
			}
			return virtualAddress;
		}
	}
}
