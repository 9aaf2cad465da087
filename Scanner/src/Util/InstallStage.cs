/*
 * Install stages, implicitly numbered 0 to 2; the default value is Installing.
 */
namespace Scanner.Util {
  public enum InstallStage {
    Installing,
    FreeToInstall,
    LockedForInstall
  }
}
