/*
 * Moves an existing file from an output directory into a backup directory and reports each step in
 * a MoveIfExistsResult instead of throwing. Either directory can be created on request. Checks run
 * in order, and the method returns at the first step that cannot go on, so later fields keep their
 * defaults of false and null.
 */
using System;
using System.IO;

namespace QUAVABEX.Tools
{
   public static class FileTools
   {
      public struct MoveIfExistsResult
      {
         public bool outputDirExisted;
         public Exception outputDirCreationException;

         public bool backupDirExisted;
         public Exception backupDirCreationException;

         public bool outputFileExisted;

         public bool fileMoved;
         public Exception fileMoveException;
      }

      public static MoveIfExistsResult MoveIfExists(string outputDir, bool tryCreateOutputDir,
         string outputFileName,
         string backupDir, bool tryCreateBackupDir, string backupFileName)
      {
         MoveIfExistsResult result = new MoveIfExistsResult();

         if (Directory.Exists(outputDir))
         {
            result.outputDirExisted = true;
         }
         else if (tryCreateOutputDir)
         {
            try
            {
               // A newly created directory leaves outputDirExisted false with no exception set,
               // which tells the caller it was created here.
               Directory.CreateDirectory(outputDir);
            }
            catch (Exception ex)
            {
               result.outputDirCreationException = ex;
               return result;
            }
         }
         else
         {
            // The directory is missing and creation was not wanted, so every field stays at its
            // default.
            return result;
         }

         string sExistingFilePath = Path.Combine(outputDir, outputFileName);

         if (File.Exists(sExistingFilePath))
         {
            result.outputFileExisted = true;

            if (Directory.Exists(backupDir))
            {
               result.backupDirExisted = true;
            }
            else if (tryCreateBackupDir)
            {
               try
               {
                  Directory.CreateDirectory(backupDir);
               }
               catch (Exception ex)
               {
                  result.backupDirCreationException = ex;
                  return result;
               }
            }
            else
            {
               return result;
            }

            string destFilePath = Path.Combine(backupDir, backupFileName);
            try
            {
               // If this throws, for example because the destination file already exists, the
               // exception is stored and fileMoved stays false.
               File.Move(sExistingFilePath, destFilePath);
               result.fileMoved = true;
            }
            catch (Exception ex)
            {
               result.fileMoveException = ex;
            }
         }
         return result;
      }
   }
}
