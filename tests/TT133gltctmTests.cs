using System.Data;
using SmDefine;
using Xunit;

namespace Tests
{
    // The template editors' line plug-ins: the hosts open a new line with Input (F4) and a full copy
    // with Add (Ctrl+F4); both must refuse a code the view already holds, and Edit only another row's.
    public class TT133gltctmTests
    {
        static DataView Lines(out DataRowView first)
        {
            DataTable lines = new DataTable();
            lines.Columns.Add("ma_so");
            lines.Rows.Add("100");
            lines.Rows.Add("200");
            first = lines.DefaultView[0];
            return lines.DefaultView;
        }

        [Fact]
        public void TT133gltctm2RefusesATakenCodeOnInputAndAdd()
        {
            DataRowView first;
            TT133gltctm2.StartUp.source = Lines(out first);
            TT133gltctm2.StartUp.currentItem = first;
            TT133gltctm2.StartUp.editMode = ActionTask.Input;
            Assert.True(TT133gltctm2.StartUp.IsExitsma_so("200"));
            TT133gltctm2.StartUp.editMode = ActionTask.Add;
            Assert.True(TT133gltctm2.StartUp.IsExitsma_so("100"));
            TT133gltctm2.StartUp.editMode = ActionTask.Edit;
            Assert.False(TT133gltctm2.StartUp.IsExitsma_so("100"));
            Assert.True(TT133gltctm2.StartUp.IsExitsma_so("200"));
        }

        [Fact]
        public void TT133gltctmTSCDTTTRefusesATakenCodeOnInputAndAdd()
        {
            DataRowView first;
            TT133gltctmTSCDTTT.StartUp.source = Lines(out first);
            TT133gltctmTSCDTTT.StartUp.currentItem = first;
            TT133gltctmTSCDTTT.StartUp.editMode = ActionTask.Input;
            Assert.True(TT133gltctmTSCDTTT.StartUp.IsExitsma_so("200"));
            TT133gltctmTSCDTTT.StartUp.editMode = ActionTask.Add;
            Assert.True(TT133gltctmTSCDTTT.StartUp.IsExitsma_so("100"));
            TT133gltctmTSCDTTT.StartUp.editMode = ActionTask.Edit;
            Assert.False(TT133gltctmTSCDTTT.StartUp.IsExitsma_so("100"));
            Assert.True(TT133gltctmTSCDTTT.StartUp.IsExitsma_so("200"));
        }
    }
}
