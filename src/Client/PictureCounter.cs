using System;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    public class PictureCounter : Counter
    {
        public int Count { get { return Manifest.PictureCounterInfo.Slides.Length; } }

        public int Index { get { return CounterState.CounterValue; } }

        /// <summary>
        /// Wraps any integer into 0..Count-1 before storing, e.g. with Count 4, -1 becomes 3 and 9
        /// becomes 1. With Count 0 there is no slide and nothing is set.
        /// </summary>
        public override void SetValue(int newValue)
        {
            if (Count == 0) return;

            while (newValue < 0)
                newValue += Count;

            while (newValue >= Count)
                newValue -= Count;

            base.SetValue(newValue);
        }

        /// <summary>
        /// Advances to the next slide, wrapping from the last slide back to 0.
        /// </summary>
        public void Slide()
        {
            if (!AllowInteractLocked()) return;

            var value = Index + 1;

            if (value >= Count)
                value = 0;

            SetValue(value);
        }

        /// <summary>
        /// Clamps the index into range instead of throwing, so -5 yields the first slide and a
        /// too-large index the last; with no slides it gives null.
        /// </summary>
        public SlideInfo GetSlide(int index)
        {
            if (Count == 0) return null;

            if (index < 0)
                index = 0;

            if (index > Count - 1)
                index = Count - 1;

            return Manifest.PictureCounterInfo.Slides[index];
        }

        public AtlasInfo GetAtlasForSlide(int index)
        {
            if (Count == 0) return null;

            if (index < 0)
                index = 0;

            if (index > Count - 1)
                index = Count - 1;

            // The slide's Order is used as an index into Manifest.Atlases, so it must stay within
            // that array.
            return Manifest.Atlases[Manifest.PictureCounterInfo.Slides[index].Order];
        }
        public SlideInfo CurrentSlide
        {

            get
            {
                // Returns null rather than throwing when the stored counter value is beyond the
                // slide list.
                if (Manifest.PictureCounterInfo.Slides.Length > Index)
                    return Manifest.PictureCounterInfo.Slides[Index];

                return null;
            }
        }

        public AtlasInfo GetCurrentSlideAtlas
        {
            get
            {
                // Each check guards the atlas lookup, so a missing slide, negative Order or short
                // atlas list gives null.
                if (CurrentSlide != null 
                    && CurrentSlide.Order >= 0 
                    && Manifest.Atlases != null 
                    && Manifest.Atlases.Length > CurrentSlide.Order)
                    return Manifest.Atlases[CurrentSlide.Order];

                return null;
            }
        }

        public void Randomize()
        {
            if (!AllowRandomize()) return;

            // The seed is the low 32 bits of the current tick count, so two calls within the same
            // tick produce the same value.
            var random = new Random((int)DateTime.UtcNow.Ticks);

            var value = random.Next(0, Count);

            // Goes through an action rather than SetValue so the change is handled like any other
            // counter change.
            new ChangeCounterValueAction(this, value, true).Execute();
        }

        public bool AllowRandomize()
        {
            // Preview and Setup modes permit randomizing even when the behaviour forbids it, but
            // the lock check always applies.
            return (Behaviour.AllowRandomize || Model.Mode == ModelMode.Preview || Model.Mode == ModelMode.Setup) && AllowInteractLocked();
        }
    }
}
