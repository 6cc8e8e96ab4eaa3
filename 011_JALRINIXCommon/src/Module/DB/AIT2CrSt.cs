/*
 * Holds one public string constant, PA_A2_PW, for the DB module.
 */
namespace JALRINIX.Common.Module.DB {
   public static class AIT2CrSt {
      public const string PA_A2_PW = @"#,X^YXY]Y^""YX*#QX(XP +%,";
   }
}
