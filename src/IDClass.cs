/*
 * Links an ID to its parent Filter and toggles the ID's entry in that filter's SelectionList:
 * Select removes it, and Deselect adds it.
 */
using System;
using System.Collections.Generic;

namespace SwdeFileModule
{
    public class IDClass
    {

        public String ID;
        public Filter Parent;
        public IDClass(String _ID,Filter parent)
        {
            this.ID = _ID;
            Parent = parent;
        }

        public void Select()
        {
            Parent.SelectionList.Remove(ID);
            
        }

        public void Deselect()
        {
            // The Remove before Add stops a repeated Deselect from adding a second copy.
            Parent.SelectionList.Remove(ID);
            Parent.SelectionList.Add(ID);
        }
    }
}
