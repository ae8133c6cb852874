/*
 * Plain mutable holder of one finger's force, value, name and descriptor flag, with no behaviour.
 */
namespace DradeTra.VM.Base
{
    public class FingerSetupState
    {
        public float Force { get; set; }

        public float Value { get; set; }

        public bool HasDescriptor { get; set; }

        public string Name { get; set; }
    }
}
