/*
 * A small round "?" button that shows its help text in a flyout when clicked. Assigning HelpText
 * fires the property-changed callback, which calls UpdateFlyout. UpdateFlyout trims the text,
 * enables the button only when text remains, copies the text into the automation help text, and
 * then either clears the flyout or builds a new one. The constructor sets a fixed size and colours
 * and then calls UpdateFlyout itself, so the empty default leaves the button disabled.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace GaldeVo.Connect.App.Controls;

public sealed class HelpButton : Button
{
    /// <summary>
    /// The callback runs only when the value actually changes, so the empty default never triggers
    /// it; that is why the constructor calls UpdateFlyout directly.
    /// </summary>
    public static readonly DependencyProperty HelpTextProperty = DependencyProperty.Register(
        nameof(HelpText),
        typeof(string),
        typeof(HelpButton),
        new PropertyMetadata(string.Empty, OnHelpTextChanged));

    public HelpButton()
    {
        Width = 28;
        Height = 28;
        MinWidth = 28;
        Padding = new Thickness(0);
        // A radius of 14 is half the 28 width and height, which makes the button a circle.
        CornerRadius = new CornerRadius(14);
        Content = "?";
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Center;
        Background = new SolidColorBrush(ColorHelper.FromArgb(255, 247, 251, 255));
        BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 215, 230, 255));
        BorderThickness = new Thickness(1);
        Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 21, 119, 242));
        FontWeight = FontWeights.SemiBold;
        ToolTipService.SetToolTip(this, "Help");
        AutomationProperties.SetName(this, "Help");
        UpdateFlyout();
    }

    public string HelpText
    {
        get => (string)GetValue(HelpTextProperty);
        set => SetValue(HelpTextProperty, value);
    }

    private static void OnHelpTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is HelpButton button)
        {
            button.UpdateFlyout();
        }
    }

    private void UpdateFlyout()
    {
        var text = HelpText?.Trim() ?? string.Empty;
        IsEnabled = !string.IsNullOrWhiteSpace(text);
        AutomationProperties.SetHelpText(this, text);
        if (string.IsNullOrWhiteSpace(text))
        {
            Flyout = null;
            return;
        }

        // A new flyout is built on every text change. The 380 maximum width with whole-word
        // wrapping keeps long help text in a narrow, wrapped panel.
        Flyout = new Flyout
        {
            Content = new Border
            {
                MaxWidth = 380,
                Padding = new Thickness(14, 12, 14, 12),
                Child = new TextBlock
                {
                    Text = text,
                    TextWrapping = TextWrapping.WrapWholeWords,
                    Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 22, 35, 60))
                }
            }
        };
    }
}
