/*
 * Connection states; a default or zero value always reads as Disconnected.
 */
namespace Scanner.Server {
  public enum ConnectionStatus {
    Disconnected = 0,
    Unauthorized,
    Connected
  }
}
