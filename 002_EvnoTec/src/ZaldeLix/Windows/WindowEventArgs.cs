/*
 * Defines event data for window moves and resizes. The changing variants carry the current
 * location and size plus a nullable replacement that starts as null, for a handler to set.
 * SizeChangingEventArgs extends LocationChangingEventArgs, so a resize handler can replace both
 * position and size. The changed variant reports whether a move, a resize or both happened.
 */
using System;
using System.Windows;

namespace EvnoTec.ZaldeLix.Windows
{
    public class LocationChangingEventArgs : EventArgs
    {
        public Point Location { get; private set; }
        /// <summary>
        /// Null means no handler asked for a different location.
        /// </summary>
        public Point? NewLocation { get; set; }

        internal LocationChangingEventArgs(Point point)
        {
            Location = point;
            NewLocation = null;
        }
    }

    public class SizeChangingEventArgs : LocationChangingEventArgs
    {
        public Size Size { get; private set; }
        public Size? NewSize { get; set; }

        /// <summary>
        /// The size argument is stored as given.
        /// </summary>
        public SizeChangingEventArgs(Point point, Size sizeInPixel) : base(point)
        {
            Size = sizeInPixel;
            NewSize = null;
        }
    }

    public class WindowPositionChangedEventArgs : EventArgs
    {
        public bool Moved { get; private set; }
        public bool Sized { get; private set; }

        public WindowPositionChangedEventArgs(bool moved, bool sized)
        {
            Moved = moved;
            Sized = sized;
        }
    }
}
