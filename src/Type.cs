/*
 * Defines a two-member enum with explicit integer values: Speed is 0 and Distance is 1.
 */
using System;
using Xamarin.Forms;

namespace Race2
{
    public enum Type
    {
        Speed = 0,
        Distance = 1
    }
}
