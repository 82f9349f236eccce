/*
 * Checks the AppSpecific lookups: the base class and graphics folder for each code, the release
 * markers of this build, and which IP text counts as shared.
 */
using Xunit;

namespace MidaVia.Tests
{
    public class AppSpecificTests
    {
        /// <summary>
        /// Codes in the same group share a base class and a folder. Undefined and ListCount both
        /// land on Undefined and "General", as SEP does.
        /// </summary>
        [Theory]
        [InlineData(AppSpecific.Code.Undefined, AppSpecific.Code.Undefined, "General")]
        [InlineData(AppSpecific.Code.SEP, AppSpecific.Code.Application, "General")]
        [InlineData(AppSpecific.Code.AxpController, AppSpecific.Code.Device, "Devices")]
        [InlineData(AppSpecific.Code.AppDatabase, AppSpecific.Code.DataInterface, "DataSystems")]
        [InlineData(AppSpecific.Code.ListCount, AppSpecific.Code.Undefined, "General")]
        public void BaseClassAndFolderFollowTheGroup(AppSpecific.Code appClass, AppSpecific.Code baseClass, string folder)
        {
            Assert.Equal(baseClass, AppSpecific.BaseClass(appClass));
            Assert.Equal(folder, AppSpecific.GraphicsFileFolder(appClass));
        }

        [Fact]
        public void ReleaseMarkersAndSharedIp()
        {
            // BuildSpecificPermissions marks this build as alpha.
            Assert.Equal("a", AppSpecific.CodeDot());
            Assert.Equal("Alpha", AppSpecific.CodeCircle());

            // An empty address counts as shared, while one specific address does not.
            Assert.True(AppSpecific.SharedIp(""));
            Assert.False(AppSpecific.SharedIp("10.1.10.21"));
        }
    }
}
