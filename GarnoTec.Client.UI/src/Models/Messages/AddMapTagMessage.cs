/*
 * An immutable message record that carries one map tag string and compares by value.
 */
namespace GarnoTec.Client.UI.Models.Messages;

public sealed record AddMapTagMessage(string Tag);
