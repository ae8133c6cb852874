/*
 * Chooses which of several motion axes the board moved along most during a tracking run. Track
 * projects the previous and current quaternion onto each axis and adds the absolute change to that
 * axis's accumulator, skipping changes of 0.5 or more. Finished reports the axis with the largest
 * total as DetectedValue. The accumulators are never cleared here, so totals grow for the
 * detector's whole lifetime.
 */
using System;
using System.Collections.Generic;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorAxes;
using QuateDex.Base.Core;

namespace DradeTra.Model.SensorDetectors
{
    
    public class MotionAxisDetector : QuaternionTracker
    {
        public IReadOnlyList<MotionAxis> Axes { get; }
        /// <summary>
        /// Holds one running total per axis, in the same order as Axes, and is sized when the
        /// detector is constructed.
        /// </summary>
        private readonly float[] influenceAccumulator;

        public MotionAxisDetector(BoardItem board, IReadOnlyList<MotionAxis> axes) : base( board )
        {
            Axes = axes;
            influenceAccumulator = new float[axes.Count];
        }

        /// <summary>
        /// A change of 0.5 or more between consecutive samples is dropped instead of added.
        /// </summary>
        private const float bogusInfluenceStep = 0.5f;

        protected override void Track()
        {
            if( !CurrentQuaternion.HasValue ) return; // it really shouldn't be this case.
            // The first sample has nothing to compare against, so it adds nothing.
            if( !PreviousQuaternion.HasValue ) return; // first track call.

            var currentQuaternion = CurrentQuaternion.Value;
            var previousQuaternion = PreviousQuaternion.Value;

            int index = 0;
            foreach (var axis in Axes)
            {
                float previousValue = axis.ProjectValue(previousQuaternion);
                float currentValue = axis.ProjectValue(currentQuaternion);
                if (Math.Abs(currentValue - previousValue) < bogusInfluenceStep)
                {
                    influenceAccumulator[index] += Math.Abs(currentValue - previousValue);
                }
                ++index;
            }
        }

        protected override void Finished()
        {
            int index = 0;
            // If Axes is empty or every total is zero, maxIndex stays not-found and DetectedValue
            // is left unset. Because the comparison is strict, a tie keeps the earlier axis:
            // totals {0.8, 0.8, 0.2} pick index 0.
            int maxIndex = Arithmetic.NotFoundIndex;
            float maxInfluence = 0f;
            foreach (var influence in influenceAccumulator)
            {
                if (influence > maxInfluence)
                {
                    maxInfluence = influence;
                    maxIndex = index;
                }
                ++index;
            }

            if (maxIndex != Arithmetic.NotFoundIndex)
            {
                DetectedValue = Axes[maxIndex];
            }
           
       }
    }
}
