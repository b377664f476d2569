using System.IO;
using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowLoadDefinesTypesColumnsAndConstants()
        {
            Lab.Main.Dispose();
            Lab.Main.Show();
            Assert.All(FWintern.gszExpTypeNames, Assert.NotNull);
            Assert.Equal("Absolute Lateralization", FWintern.gszExpTypeNames[0]);
            Assert.Equal(9, FWintern.ItemList.ColCount);
            for (int i = 0; i <= 15; i++)
                Assert.Equal(i > 10, (INISettings.gconstExp[i].Flags & FWintern.VariableFlags.vfDisabled) != 0);
            Assert.Equal("Show Result Table", Lab.Main.mnuResult.Text);
            Assert.Equal(10, INISettings.glRepetition);
        }

        [Fact]
        public void NextItemMarksAndMovesOn()
        {
            clsItemList IL = new clsItemList();
            IL.AddCol("Index", clsItemList.ItemListFlags.ifInteger);
            IL.ItemCount = 3;
            Assert.False(IL.NextItem());
            Assert.Equal(clsItemList.Status.FinishedOK, IL.get_ItemStatus(0, ""));
            Assert.False(IL.NextItem());
            Assert.True(IL.NextItem());
            Assert.Equal(2, IL.ItemIndex);
        }

        [Fact]
        public void InterleavedNextItemGoesRoundAmongTheFirstUnfinished()
        {
            clsItemList IL = new clsItemList();
            IL.AddCol("Index", clsItemList.ItemListFlags.ifInteger);
            IL.ItemCount = 4;
            Assert.False(IL.NextItem(2));
            Assert.Equal(1, IL.ItemIndex);
            Assert.False(IL.NextItem(2));
            Assert.Equal(0, IL.ItemIndex);
            IL.set_ItemStatus(0, "", clsItemList.Status.FinishedOK);
            Assert.False(IL.NextItem(2));
            Assert.Equal(1, IL.ItemIndex);
            Assert.False(IL.NextItem(2));
            Assert.Equal(2, IL.ItemIndex);
            IL.set_ItemStatus(1, "", clsItemList.Status.FinishedError);
            IL.set_ItemStatus(2, "", clsItemList.Status.FinishedOK);
            Assert.False(IL.NextItem(2));
            Assert.Equal(3, IL.ItemIndex);
            Assert.False(IL.NextItem(2));
            Assert.Equal(3, IL.ItemIndex);
            IL.set_ItemStatus(3, "", clsItemList.Status.FinishedOK);
            Assert.True(IL.NextItem(2));
        }

        [Fact]
        public void ColumnsAreMatchedWithoutRegardToCase()
        {
            Lab.Start(0);
            FWintern.ItemList.ItemCount = 1;
            FWintern.ItemList.set_Item(0, "Phase Index", "4");
            FWintern.ItemList.set_AppendToItem(0, "DESCRIPTION", false, " ", "a");
            FWintern.ItemList.set_AppendToItem(0, "description", false, " ", "b");
            Assert.Equal("4", FWintern.ItemList.get_Item(0, "PHASE INDEX"));
            Assert.Equal("a b", FWintern.ItemList.get_Item(0, "Description"));
            Assert.Equal("", FWintern.ItemList.get_Item(0, "no such column"));
        }

        [Fact]
        public void SavedListIsReadBackWithItsOptimalPhase()
        {
            Lab.Start(0);
            Assert.Equal(0, Events.OnCreateItemList());
            string szFile = Path.GetTempFileName();
            Assert.Equal("", FWintern.ItemList.Save(szFile));
            string[,] szArr = null;
            Assert.Equal("", new CSVParser().ReadArr(szFile, ref szArr));
            Assert.Equal("Optimal phase", szArr[0, 7]);
            Assert.Equal(FWintern.ItemList.get_Item(0, "Optimal phase"), szArr[1, 7]);
            Assert.Equal(13, szArr[1, 7].Split(' ').Length);
            Assert.Equal(FWintern.ItemList.ItemCount + 1, szArr.GetLength(0));
            Assert.NotEqual("", new CSVParser().ReadArr(szFile + ".missing", ref szArr));
        }
    }
}
