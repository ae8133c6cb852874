using System;
using QuateDex.Base.Core;

namespace QuateDex.Base.Tools
{
    /// <summary>
    /// Collects per-axis extremes of compass samples. The correction scales each axis so its
    /// half-range matches the mean half-range of all three.
    /// </summary>
    public class CompassCalibrator
    {
        private float maxx = float.MinValue;
        private float maxy = float.MinValue;
        private float maxz = float.MinValue;
        private float minx = float.MaxValue;
        private float miny = float.MaxValue;
        private float minz = float.MaxValue;

        /// <summary>
        /// Each sample can only widen the ranges; call Reset before starting a new calibration.
        /// </summary>
        public void Step(Vector3f value)
        {
            maxx = Math.Max(value.X, maxx);
            maxy = Math.Max(value.Y, maxy);
            maxz = Math.Max(value.Z, maxz);
            minx = Math.Min(value.X, minx);
            miny = Math.Min(value.Y, miny);
            minz = Math.Min(value.Z, minz);
        }

        /// <summary>
        /// Needs at least two distinct samples on every axis. A zero or untouched range gives
        /// infinite or NaN factors.
        /// </summary>
        public Matrix3f CorrectionMatrix
        {
            get
            {
                // http://develodesign.co.uk/wp-content/uploads/2013/08/ComputingInclinationAndHeadingFromTheAccelerometerAndMagnetometer_V1.pdf
                // avgr=0.5(maxx-minx) , avgrb=0.5(maxy-miny), avgby=0.5(maxz-minz)
                // Havg=0.33(avgrbc+avgrc+avgby)
                // X=Havg/avgrb, Y=Havg/avgrb, Z=Havg/avgby

                var scale_x = (maxx - minx) / 2;  // get average x axis max chord length in counts
                var scale_y = (maxy - miny) / 2;  // get average y axis max chord length in counts
                var scale_z = (maxz - minz) / 2;  // get average z axis max chord length in counts

                // Example: half-ranges 40, 50 and 60 average 50, giving factors 1.25, 1.0 and
                // about 0.83.
                var scale_avg = (scale_x + scale_y + scale_z) / 3;  // calc average max length

                var new_scale_factor_x = scale_avg / scale_x;  // calc value to scale x axis chord length to average
                var new_scale_factor_y = scale_avg / scale_y;  // calc value to scale y axis chord length to average
                var new_scale_factor_z = scale_avg / scale_z;  // calc value to scale z axis chord length to average

                return new Matrix3f
                {
                    M00 = new_scale_factor_x,
                    M01 = 0,
                    M02 = 0,
                    M10 = 0,
                    M11 = new_scale_factor_y,
                    M12 = 0,
                    M20 = 0,
                    M21 = 0,
                    M22 = new_scale_factor_z
                };
            }
        }

        /// <summary>
        /// Restores the sentinels so the next Step sets both min and max of each axis to that
        /// sample.
        /// </summary>
        public void Reset()
        {
            maxx = float.MinValue;
            maxy = float.MinValue;
            maxz = float.MinValue;
            minx = float.MaxValue;
            miny = float.MaxValue;
            minz = float.MaxValue;
        }

    }
}
