using System;

namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Description of what actions are allowed for the element 
    /// </summary>
    public class BehaviourInfo
    {
        private int _rotation;
        private DeckBehaviourInfo _deckBehaviour;
        private BagBehaviourInfo _bagBehaviour;
        private DiceBehaviourInfo _diceBehaviour;

        /// <summary>
        /// By default every action is allowed except magnetism and random rotation, with rotation
        /// limited to 90 degrees.
        /// </summary>
        public BehaviourInfo()
        {
            AllowFlip = true;
            AllowSelect = true;
            AllowMove = true;
            AllowChangeLock = true;
            AllowRotate = true;
            AllowRandomize = true;
            AllowMagnetism = false;
            Rotation = 90;
            AllowPutToHand = true;
            AllowPutToBag = true;
            AllowPutToDeck = true;
            RandomizeRotation = false;
            DeckBehaviour = new DeckBehaviourInfo();
            BagBehaviour = new BagBehaviourInfo();
            DiceBehaviour = new DiceBehaviourInfo();
        }

        /// <summary>
        /// Is flip action allowed
        /// </summary>
        public bool AllowFlip { get; set; }
        
        /// <summary>
        /// Is move action allowed
        /// </summary>
        public bool AllowMove { get; set; }

        /// <summary>
        /// Is select action allowed
        /// </summary>
        public bool AllowSelect { get; set; }

        /// <summary>
        /// Is lock/unlock actions allowed
        /// </summary>
        public bool AllowChangeLock { get; set; }

        /// <summary>
        /// Is magnetism action allowed
        /// </summary>
        public bool AllowMagnetism { get; set; }

        /// <summary>
        /// How many degrees element could be rotated to each side
        /// 0 - no rotation, 180 - mirror rotation
        /// </summary>
        public int Rotation
        {
            get { return _rotation; }
            // Stored as a magnitude capped at 180, so -270 becomes 180 and -45 becomes 45.
            set
            {
                _rotation = Math.Abs(value);
                if (_rotation > 180) _rotation = 180;
            }
        }

        /// <summary>
        /// Is rotation allowed
        /// </summary>
        public bool AllowRotate { get; set; }
        
        /// <summary>
        /// Is randomize action allowed
        /// </summary>
        public bool AllowRandomize { get; set; }

        /// <summary>
        /// Is moving to hand action allowed
        /// </summary>
        public bool AllowPutToHand { get; set; }

        /// <summary>
        /// Is moving to bag action allowed
        /// </summary>
        public bool AllowPutToBag { get; set; }

        /// <summary>
        /// Is moving to deck action allowed
        /// </summary>
        public bool AllowPutToDeck { get; set; }
        
        /// <summary>
        /// Should rotation be randomize on slide
        /// </summary>
        public bool RandomizeRotation { get; set; }

        /// <summary>
        /// Should the placement position be randomized on slide
        /// </summary>
        public bool RandomizeSlide { get; set; }

        /// <summary>
        /// Behaviour information for deck
        /// </summary>
        public DeckBehaviourInfo DeckBehaviour
        {
            get { return _deckBehaviour; }
            // Null is replaced with a fresh default, so DeckBehaviour is never null once set.
            set
            {
                _deckBehaviour = value ?? new DeckBehaviourInfo();
            }
        }

        /// <summary>
        /// Behaviour information for bag
        /// </summary>
        public BagBehaviourInfo BagBehaviour
        {
            get { return _bagBehaviour; }
            set
            {
                // Null is replaced with a fresh default, so BagBehaviour is never null once set.
                _bagBehaviour = value ?? new BagBehaviourInfo();
            }
        }

        /// <summary>
        /// Behaviour information for dice
        /// </summary>
        public DiceBehaviourInfo DiceBehaviour
        {
            get { return _diceBehaviour; }
            set
            {
                // Null is replaced with a fresh default, so DiceBehaviour is never null once set.
                _diceBehaviour = value ?? new DiceBehaviourInfo();
            }
        }
    }
}
