using QuateDex.Base.Core;

namespace DradeTra.VM.Core
{
    /// <summary>
    /// Exponential smoothing of a vector: each sample moves Value by (1 - factor) towards it.
    /// </summary>
    public class VectorSmoothingFilter
    {
        private readonly float factor;

        public VectorSmoothingFilter(double factor)
        {
            this.factor = (float)factor;
        }

        public Vector3f Value { get; private set; } = Vector3f.Zero;

        public void Update(Vector3f sample)
        {
            Value = Value * factor + sample * (1 - factor);
        }
    }
}
