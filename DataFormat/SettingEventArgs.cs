/*
 * Carries a read-only name with an event and lists the Common and Selected states of a curve.
 */
using System;

namespace DataFormat
{
    public class SettingEventArgs : EventArgs
    {
        private string name;
        public string Name { get { return name; } }
        public SettingEventArgs(string name)
        {
            this.name = name;
        }
    }
    public enum Status
    {
        Common,
        Selected,
    }
}
