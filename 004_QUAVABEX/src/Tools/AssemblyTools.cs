/*
 * Reads the linker timestamp from the COFF file header of an assembly's file and returns it as
 * local time. It returns DateTime.MinValue when the file is missing or reading fails. It walks the
 * PE layout by hand and maps the raw header bytes onto the private _IMAGE_FILE_HEADER struct.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Tools
{
   public class AssemblyTools
   {
      [Obsolete("Diese Funktion liefert bei Verwendung von neueren Compiler-Versionen / Stichwort Win10/Reproduciable Builds ein Random-Datum -> BuildDate muss als Teil eines Build-Tasks gesetzt/generiert werden.")]
      public static DateTime GetBuildDateTime(Assembly assembly, ILogger logger = null)
      {
         try
         {
            string filePath = assembly.Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            // The header struct is 20 bytes, so this buffer also covers the 4-byte offset and
            // signature reads.
            var buffer = new byte[System.Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
            if (File.Exists(filePath))
            {
               using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
               {
                  stream.Position = c_PeHeaderOffset;
                  stream.Read(buffer, 0, 4);
                  stream.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
                  stream.Read(buffer, 0, 4);  // "PE\0\0"
                  // The stream now sits at the start of the file header, so this read fills all 20
                  // bytes.
                  stream.Read(buffer, 0, buffer.Length);
               }
               // Pinning fixes the array's address while PtrToStructure reads from it, and the
               // finally block releases the pin even if marshalling throws.
               var pinnedHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
               try
               {
                  var coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedHandle.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));
                  var timestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                  // TimeDateStamp counts seconds from the Unix epoch built on the line above.
                  timestamp = timestamp.AddSeconds(coffHeader.TimeDateStamp);
                  timestamp = timestamp.ToLocalTime();
                  return timestamp;
               }
               finally
               {
                  pinnedHandle.Free();
               }
            }
         }
         catch (Exception ex)
         {
            logger?.LogError(ex, "Fehler beim Auslesen des Buildzeitpunktes.");
         }
         return DateTime.MinValue;
      }


      #region structs
      /// <summary>
      /// Sequential layout maps the fields one to one onto the header bytes, which puts
      /// TimeDateStamp at byte offset 4.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      struct _IMAGE_FILE_HEADER
      {
         public ushort Machine;
         public ushort NumberOfSections;
         public uint TimeDateStamp;
         public uint PointerToSymbolTable;
         public uint NumberOfSymbols;
         public ushort SizeOfOptionalHeader;
         public ushort Characteristics;
      }


      #endregion structs

   }
}
