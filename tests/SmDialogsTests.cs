using SmDialogs.Models;
using Xunit;

namespace Tests
{
    // SmDialogs.Models.ModelDataCollection: the "tick all" flag of a pick list and its items.
    public class SmDialogsTests
    {
        [Fact]
        public void UntickingOneItemKeepsTheOthersTickedAndClearsTheAllFlag()
        {
            ModelDataCollection list = new ModelDataCollection();
            list.Add(new ModelDataItem { Owner = list });
            list.Add(new ModelDataItem { Owner = list });
            list.IsAllChecked = true;

            list[0].IsChecked = false;

            Assert.True(list[1].IsChecked);
            Assert.False(list.IsAllChecked);

            list[0].IsChecked = true;
            Assert.True(list.IsAllChecked);
        }
    }
}
