// Stand-in for Xam.Plugin.DeviceMotion: the motion sensors, whose readings are reported to it by whoever plays the device.
using System;
using System.Collections.Generic;
using DeviceMotion.Plugin.Abstractions;

namespace DeviceMotion.Plugin.Abstractions
{
    public enum MotionSensorType
    {
        Accelerometer
    }

    public enum MotionSensorDelay
    {
        Ui
    }

    public class MotionVector
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class SensorValueChangedEventArgs : EventArgs
    {
        public MotionSensorType SensorType { get; set; }
        public object Value { get; set; }
    }
}

namespace DeviceMotion.Plugin
{
    public static class CrossDeviceMotion
    {
        public static DeviceMotionImplementation Current { get; } = new DeviceMotionImplementation();
    }

    public class DeviceMotionImplementation
    {
        private readonly HashSet<MotionSensorType> activeSensors = new HashSet<MotionSensorType>();

        public event EventHandler<SensorValueChangedEventArgs> SensorValueChanged;

        /// <summary>
        /// In this stub the interval is ignored and no sensor starts; readings arrive only through
        /// ReportReading, whereas the plugin starts the hardware sensor at that delay.
        /// </summary>
        public void Start(MotionSensorType sensorType, MotionSensorDelay interval)
        {
            activeSensors.Add(sensorType);
        }

        public void Stop(MotionSensorType sensorType)
        {
            activeSensors.Remove(sensorType);
        }

        public bool IsActive(MotionSensorType sensorType)
        {
            return activeSensors.Contains(sensorType);
        }

        /// <summary>
        /// A reading from the sensor, raised as SensorValueChanged while that sensor is active.
        /// </summary>
        public void ReportReading(MotionSensorType sensorType, MotionVector value)
        {
            if (IsActive(sensorType))
            {
                SensorValueChanged?.Invoke(this, new SensorValueChangedEventArgs { SensorType = sensorType, Value = value });
            }
        }
    }
}
