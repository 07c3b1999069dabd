/*
 * Checks two value converters in both directions under the invariant culture. The distance
 * converter maps 402.336 to 0.25 (a factor of 1609.344), and the speed converter maps 10 to 22.37
 * (a factor of 2.237), both to six decimal places. A null value comes back as false.
 */
using System.Globalization;
using Xunit;

namespace Race2.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void ConvertersTurnMetresAndSpeedsBothWays()
        {
            var distance = new Dist2KMConverter();
            Assert.Equal(0.25, (double)distance.Convert(402.336, typeof(double), null, CultureInfo.InvariantCulture), 6);
            Assert.Equal(402.336, (double)distance.ConvertBack(0.25, typeof(double), null, CultureInfo.InvariantCulture), 6);
            Assert.Equal(false, distance.Convert(null, typeof(double), null, CultureInfo.InvariantCulture));

            var speed = new Deceleration2KMConverter();
            Assert.Equal(22.37, (double)speed.Convert(10.0, typeof(double), null, CultureInfo.InvariantCulture), 6);
            Assert.Equal(10.0, (double)speed.ConvertBack(22.37, typeof(double), null, CultureInfo.InvariantCulture), 6);
            Assert.Equal(false, speed.ConvertBack(null, typeof(double), null, CultureInfo.InvariantCulture));
        }
    }
}
