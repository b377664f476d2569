using System.IO;
using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void CreateRepeatsTheRowsWithIndexCountedOn()
        {
            Lab.Start(0);
            Lab.Constant(1, "4");
            INISettings.glRepetition = 3;
            Lab.Main.CreateItemList();
            clsItemList IL = FWintern.ItemList;
            Assert.Equal(12, IL.ItemCount);
            Assert.Equal(12, Lab.Main.grdItemList.Rows.Count);
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal((i + 1).ToString(), IL.get_Item(i, "Index"));
                Assert.Equal((i % 4 + 1).ToString(), IL.get_Item(i, "Phase index"));
            }
        }

        [Fact]
        public void SavedListGivesBackTheGridsCells()
        {
            Lab.Start(5);
            Lab.Variable(0, "-1", "1");
            Lab.Variable(1, "-10", "10");
            INISettings.glRepetition = 2;
            Lab.Main.CreateItemList();
            string szFile = Path.GetTempFileName();
            Assert.Equal("", Lab.Main.SaveItemList(szFile));
            string[,] szArr = null;
            Assert.Equal("", new CSVParser().ReadArr(szFile, ref szArr));
            Assert.Equal(Lab.Main.grdItemList.Rows.Count + 1, szArr.GetLength(0));
            Assert.Equal(FWintern.ItemList.ColCount, szArr.GetLength(1));
            for (int i = 0; i < Lab.Main.grdItemList.Rows.Count; i++)
                for (int j = 0; j < szArr.GetLength(1); j++)
                    Assert.Equal(Lab.Main.grdItemList.Rows[i].Cells[j].Value ?? "", szArr[i + 1, j]);
        }

        [Fact]
        public void CancelEndsWaiting()
        {
            Lab.Start(0);
            long lStart = 0;
            FWintern.WaitHP(ref lStart, 0);
            Lab.Main.CancelJob();
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(FWintern.WaitHP(ref lStart, 10000));
            Assert.True(sw.ElapsedMilliseconds < 1000);
            FWintern.gblnCancel = false;
            Assert.False(FWintern.WaitHP(ref lStart, 50));
            Assert.True(sw.ElapsedMilliseconds >= 50);
        }
    }
}
