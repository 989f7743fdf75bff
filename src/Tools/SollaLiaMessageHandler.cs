/*
 * Declares a delegate that takes a sender client id and a string payload and returns nothing.
 */
namespace EvmeRen.Tools;

public delegate void SollaLiaMessageHandler(ulong senderClientId, string data);
