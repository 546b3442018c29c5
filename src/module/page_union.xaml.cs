/*
 * Keeps a list of UnionData records, loads it from UnionList when the page is built, and mirrors
 * it into an observable copy bound to the list box. Every change goes through writeData, which
 * refreshes the bound copy and then saves the whole list. currentIndex records which entry the
 * detail button opened, and getCurrentUnionData and updateData both work on that slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CALVATO.control;
using CALVATO.lib;
using CALVATO.mode;

namespace CALVATO.module
{
    /// <summary>
    /// Page_Union.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Union : Page
    {
        /// <summary>
        /// Set by the constructor, so it holds the most recently built page.
        /// </summary>
        public static Page_Union page_union;
        /// <summary>
        /// readData replaces it wholesale when a saved list exists.
        /// </summary>
        public List<UnionData> unionDatas = new List<UnionData>();
        /// <summary>
        /// The bound copy, rebuilt by syncPage after every change.
        /// </summary>
        private ObservableCollection<UnionData> unionObserveDatas = new ObservableCollection<UnionData>();
        private UnionList unionListUtil = new UnionList();

        /// <summary>
        /// Set only by btn_detail_Click.
        /// </summary>
        private int currentIndex = 0;

        public Page_Union()
        {
            this.InitializeComponent();
            page_union = this;
            readData();
            devicelistBox.ItemsSource = unionObserveDatas;
        }

        public UnionData getCurrentUnionData()
        {
            // Returns null when the slot no longer exists, for example after a deletion shrank the
            // list.
            if (currentIndex < unionDatas.Count && currentIndex >= 0)
            {
                return unionDatas[currentIndex];
            }
            return null;
        }

        private void btn_unionAdd_Click(object sender, RoutedEventArgs e)
        {
            // Marks the edit page as adding a new entry before navigating to it.
            Page_Union_Edit.isEdit = false;
            PageFactory.getInstance().toUnionEdit();
        }

        private void btn_detail_Click(object sender, RoutedEventArgs e)
        {
            // Tag is the item's 1-based position in the list (IndexAddConvert), so subtracting 1
            // gives the list index.
            currentIndex = Convert.ToInt32(((Button)sender).Tag) - 1;
            Page_Union_Look.isNew = true;
            PageFactory.getInstance().toUnionLook();
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            Boolean result = MessageBoxX.Confirm((string)this.FindResource("dl_confirm_delete") + "?", null);
            if (result)
            {
                // Uses the same 1-based Tag as btn_detail_Click. deleteData ignores an index
                // outside the list.
                deleteData(Convert.ToInt32(((Button)sender).Tag) - 1);
            }
        }

        private void readData()
        {
            // When read returns null, the list stays empty, and the bound copy still syncs.
            List<UnionData> list = unionListUtil.read();
            if (list != null)
            {
                unionDatas = list;
            }
            syncPage();
        }

        public void writeData()
        {
            syncPage();
            unionListUtil.write(unionDatas);
        }

        public void updateData(UnionData unionData)
        {
            // Replaces the entry that btn_detail_Click last opened.
            unionDatas[currentIndex] = unionData;
            writeData();
        }

        public void addData(UnionData unionData)
        {
            unionDatas.Add(unionData);
            writeData();
        }

        public void deleteData(int index)
        {
            // An out-of-range index changes nothing and writes nothing.
            if (index >= 0 && index < unionDatas.Count)
            {
                unionDatas.RemoveAt(index);
                writeData();
            }
        }

        public void syncPage()
        {
            // Clears and refills the copy, so the list box also follows a wholesale reassignment
            // of unionDatas.
            unionObserveDatas.Clear();
            for (int i = 0; i < unionDatas.Count; i++)
            {
                unionObserveDatas.Add(unionDatas[i]);
            }
        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toLogin();
            PageFactory.getInstance().getLoginPage().logout();
        }
    }
}
