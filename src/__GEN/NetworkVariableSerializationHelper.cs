/*
 * Holds an empty method that Unity invokes automatically when the runtime loads.
 */
namespace __GEN;

internal class NetworkVariableSerializationHelper {
  [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
  internal static void InitializeSerialization() {
  }
}
