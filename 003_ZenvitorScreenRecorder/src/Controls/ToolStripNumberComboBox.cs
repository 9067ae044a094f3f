/*
 * Keeps a combo box of numeric strings in step with an integer SelectedNum. Setting SelectedNum
 * selects the matching item. If no item matches, it adds the number, re-sorts the list numerically
 * and selects the number there. A user selection parses the chosen item back into the number. Both
 * paths raise PropertyChanged for SelectedNum.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder.Controls
{
    public class ToolStripNumberComboBox : ToolStripComboBox, INotifyPropertyChanged
    {
        private int selectedNum;

        public ToolStripNumberComboBox()
        {
            InitializeComponent();

            // Items is empty right after InitializeComponent unless something added items there,
            // so this normally selects nothing.
            if (this.Items.Count > 0)
            {
                this.SelectedIndex = 0; 
            }
        }

        public int SelectedNum
        {
            get { return selectedNum; }
            set 
            {
                // Equal values do nothing: no selection change, no event.
                if (this.selectedNum != value)
                {
                    this.selectedNum = value;
                    OnSelectedNumChanged();
                }
            }
        }

        public bool HasNum(int num)
        {
            foreach (object item in this.Items)
            {
                int i = 0;
                // Items are matched by parsing their text, so "08" counts as 8 here.
                if (int.TryParse(item.ToString(), out i) && (i == num))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnSelectedNumChanged()
        {
            UpdateSelectedItem();

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedNum"));
            }
        }

        /// <summary>
        /// Matches by exact text, not by parsed value, so "08" does not match 8; the unmatched
        /// number is added as a new item.
        /// </summary>
        private void UpdateSelectedItem()
        {
            string nums = selectedNum.ToString();
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].ToString() == nums)
                {
                    SelectedIndex = i;
                    return;
                }
            }

            this.Items.Add(nums);
            // Re-sorting moves the new item, so the second scan finds its index afterwards.
            this.SortItems();

            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].ToString() == nums)
                {
                    SelectedIndex = i;
                    return;
                }
            }
        }

        private void SortItems()
        {
            // Parses every item into a sorted list and rebuilds Items from it. Text that does not
            // parse as an int is dropped, and numbers are re-added in their plain form. For
            // example, "25","5","10" becomes "5","10","25".
            SortedList<int, int> nums = new SortedList<int, int>();
            for (int i = 0; i < this.Items.Count; i++)
            {
                int num = 0;
                if (int.TryParse(Items[i].ToString(), out num))
                {
                    nums.Add(num, num);
                }
            }

            this.Items.Clear();
            foreach (KeyValuePair<int, int> pair in nums)
            {
                this.Items.Add(pair.Key.ToString());
            }
        }

        private void ToolstripNumberComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int a;
            // Ignores an index of -1, which means no selection, and items that do not parse.
            if ((SelectedIndex != -1) && (int.TryParse(Items[this.SelectedIndex].ToString(), out a)))
            {
                // Writes the field rather than SelectedNum, so UpdateSelectedItem does not run
                // again for a selection the user already made.
                this.selectedNum = a;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedNum"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SelectedIndexChanged += new System.EventHandler(this.ToolstripNumberComboBox_SelectedIndexChanged);
        }
    }
}
