/*
 * A tag entry inside a ListBox of a wndRename window, with buttons to delete it or move it one
 * place up or down. After each change to the list order it calls the window's CreateString.
 * Double-clicking an entry in the available-tags list calls the window's add handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace FreeTunes4
{
	public partial class ucTagItem : UserControl
	{
        wndRename myWnd;

        public ucTagItem(wndRename wnd)
		{
			this.InitializeComponent();

            myWnd = wnd;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            ((ListBox)this.Parent).Items.Remove(this);
            myWnd.CreateString();
        }

        private void BtnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            ListBox parent = (ListBox)this.Parent;
            parent.SelectedItem = this;
            int index = parent.SelectedIndex;
            
            // The top item (index 0) cannot move up, so nothing changes and CreateString is not
            // called.
            if (index > 0)
            {
                parent.Items.Remove(this);
                // After removal the list is one shorter, so inserting at index - 1 moves the item
                // from 2 to 1.
                parent.Items.Insert(index - 1, this);
                myWnd.CreateString();                
            }
        }

        private void BtnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            ListBox parent = (ListBox)this.Parent;
            parent.SelectedItem = this;
            int index = parent.SelectedIndex;

            // For the last item, index + 1 equals Count, so the move is skipped.
            if (index + 1 < parent.Items.Count)
            {
                parent.Items.Remove(this);
                parent.Items.Insert(index + 1, this);
                myWnd.CreateString();

            }
        }

        private void UserControl_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == System.Windows.Input.MouseButton.Left 
                && e.ClickCount == 2)
            {
                
                // Only entries in the available-tags list react, and the handler gets a null
                // sender and null args.
                if(this.Parent == myWnd.listboxAvailableTags)
                    myWnd.BtnAddTag_Click(null, null);                                              
            }
        }
    }
}
