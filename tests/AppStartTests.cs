/*
 * Starts the app through AppDriver and checks the log and the current page: the host binds the
 * media player service and the main menu is shown. Then the player circle must list its four
 * albums in this order.
 */
using System.Linq;
using Xunit;
using static Brararen.Tests.AppDriver;

namespace Brararen.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartShowsMainMenuAndThePlayerCircleListsTheServiceAlbums()
        {
            using (new AppDriver())
            {
                Assert.Contains("host: binding MediaPlayerNativeService", Log);
                Assert.Contains("answers: content view App", Log);
                Assert.IsType<MainMenuView>(CurrentPage.Content);
                Press("btn_menu_player");
                WaitFor(() => Items?.Items.Count > 0);
                Assert.Equal(new[] { "Morning Songs", "Evening Songs", "Dancing Videos", "Animal Videos" }, Run(() => Items.Items.Select(item => item.Title)));
            }
        }
    }
}
