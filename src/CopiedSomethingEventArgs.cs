/*
 * Event arguments that carry one CopiedData value, set only through the constructor and read
 * through the Data property.
 */
using Organizer;
using System;

namespace Clippy
{
    public class CopiedSomethingEventArgs : EventArgs
    {
        private CopiedData moData;

        public CopiedData Data { get { return moData; } private set { moData = value; } }

        public CopiedSomethingEventArgs(CopiedData poDataObject)
        {
            this.Data = poDataObject;
        }
    }
}
