/*
 * Holds a fixed palette of sixteen named colours for the user interface. Each colour is built once
 * from red, green and blue components and shared through static read-only fields.
 */
using System.Drawing;

namespace Renmeza.Torridon.LookAndFeel
{
  public static class RenmezaColours
  {
    /// <summary>
    /// The three-argument Color.FromArgb gives each colour full opacity. The fields cannot be
    /// reassigned, and because Color is a value type, callers get copies.
    /// </summary>
    public static readonly Color AZURE = Color.FromArgb(0x16, 0x95, 0xC3);
    public static readonly Color SKY_BLUE = Color.FromArgb(0xA4, 0xD4, 0xF1);
    public static readonly Color SLATE_BLUE = Color.FromArgb(0x3C, 0x65, 0x7D);
    public static readonly Color LIGHT_GREY = Color.FromArgb(0xC4, 0xC9, 0xD3);
    public static readonly Color IVORY = Color.FromArgb(0xF3, 0xEE, 0xE8);
    public static readonly Color BLUER_SLATE = Color.FromArgb(0x2F, 0x5B, 0x82);
    public static readonly Color TEAL = Color.FromArgb(0x16, 0xA4, 0xB3);
    public static readonly Color LIME = Color.FromArgb(0xBA, 0xBF, 0x2F);
    public static readonly Color LAVENDER = Color.FromArgb(0xA8, 0x7C, 0xB3);
    public static readonly Color ORANGE = Color.FromArgb(0xF1, 0x90, 0x28);
    public static readonly Color CITRUS = Color.FromArgb(0xF4, 0xC3, 0x33);    
    public static readonly Color SEA_BLUE = Color.FromArgb(0x7A, 0xC7, 0xC8);
    public static readonly Color MEADOW_GREEN = Color.FromArgb(0x86, 0x9B, 0x31);    
    public static readonly Color PLUM = Color.FromArgb(0x6E, 0x14, 0x44);
    public static readonly Color BURNT_ORANGE = Color.FromArgb(0xE8, 0x58, 0x21);
    public static readonly Color WARM_GREY = Color.FromArgb(0xC3, 0xB7, 0xB4);
  }
}
