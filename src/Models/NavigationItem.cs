namespace Netkiton.Models;

/// <summary>
/// One entry of the main window's navigation list; Title is what the list shows.
/// </summary>
public sealed record NavigationItem(string Title, AppPage Page);
