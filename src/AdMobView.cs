/*
 * Defines a Xamarin.Forms view whose only state of its own is an ad unit identifier, held as a
 * one-way bindable property that defaults to empty.
 */
using Xamarin.Forms;

namespace Race2
{
    public class AdMobView : View
    {
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(nameof(AdUnitId),
            typeof(string), typeof(AdMobView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }
    }
}
