/*
 * An immutable record that pairs the page view model left with the one entered.
 */
using GarnoTec.Client.UI.Views.Pages;

namespace GarnoTec.Client.UI.Models.Messages;

public sealed record PageChangedMessage(PageViewModelBase OldPage, PageViewModelBase NewPage);
