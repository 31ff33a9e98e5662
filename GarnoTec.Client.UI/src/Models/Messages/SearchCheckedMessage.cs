/*
 * An immutable record that carries one checked flag for a search toggle.
 */
namespace GarnoTec.Client.UI.Models.Messages;

public sealed record SearchCheckedMessage(bool IsChecked);
