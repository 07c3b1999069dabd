/*
 * Defines a two-member enum with explicit integer values: mph is 0 and kmh is 1.
 */
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Race2
{
    public enum Unit
    {
        mph = 0,
        kmh = 1,
    }
}
