/*
 * An immutable record that carries the search text already split into words.
 */
namespace GarnoTec.Client.UI.Models.Messages;

public sealed record SearchTextChangedMessage(string[] Words);
