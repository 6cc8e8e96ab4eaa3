/*
 * Mutable struct bundling a file name, its bytes and a type string; copies share the same byte
 * array.
 */
using System;

namespace JALRINIX.Common.Services.IFibuExportServiceData
{
    public struct Attachment
    {
        public string FileName;
        public byte[] Data;
        public string Type;

        public Attachment(string fileName, byte[] data, string type)
        {
            FileName = fileName;
            Data = data;
            Type = type;
        }
    }
}
