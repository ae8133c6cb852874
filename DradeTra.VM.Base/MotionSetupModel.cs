using System.Collections.Generic;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorAxes;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Tools;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// Base of the motion setup screens: a board, the setup copy being edited and what it offers.
    /// </summary>
    public abstract class MotionSetupModel<ImageSourceType, TSetup>
        where TSetup : IMotionSetup
    {
        protected MotionSetupModel(
            BoardItem board,
            TSetup motionSetup,
            IReadOnlyList<MotionAxis> axes,
            IReadOnlyList<IEnclosureProvider> enclosureProviders,
            IImageFetcher<ImageSourceType> imageFetcher)
        {
            Board = board;
            MotionSetup = motionSetup;
            Axes = axes;
            EnclosureProviders = enclosureProviders;
            ImageFetcher = imageFetcher;
        }

        public BoardItem Board { get; }

        public TSetup MotionSetup { get; }

        public IReadOnlyList<MotionAxis> Axes { get; }

        public IReadOnlyList<IEnclosureProvider> EnclosureProviders { get; }

        public IImageFetcher<ImageSourceType> ImageFetcher { get; }

        /// <summary>
        /// Writes the edited setup back to the board.
        /// </summary>
        public abstract void Commit();
    }
}
