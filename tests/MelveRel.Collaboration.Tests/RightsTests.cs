/*
 * Tests the rights helpers: turning a RightItem list into text and back, UserModel.IsHaveRight
 * lookups, the equality comparers for permission records, and UserManageData's date-only text form
 * of CreateTime.
 */
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;

namespace MelveRel.Collaboration.Tests
{
    public class RightsTests
    {
        [Fact]
        public void ParseToString_KeepsOnlyGrantedRights_AndParseToRightsReadsThemBack()
        {
            // Right 1 marks a granted right and 0 one that is not granted. Only the granted item
            // survives the round trip.
            var rights = new List<RightItem>
            {
                new RightItem { ID = "Approval", Name = "a", Right = 1 },
                new RightItem { ID = "LogManagement", Name = "b", Right = 0 },
            };

            var back = RightItem.ParseToRights(RightItem.ParseToString(rights));

            var only = Assert.Single(back);
            Assert.Equal("Approval", only.ID);
            Assert.Equal(1, only.Right);
        }

        [Fact]
        public void IsHaveRight_MatchesIdOrName_AndNullRightsMeansNone()
        {
            var user = new UserModel();
            // A new user has null Rights, and the check answers false instead of throwing.
            Assert.False(user.IsHaveRight("Approval"));

            user.Rights = new List<RightItem> { new RightItem { ID = "Approval", Name = "审批操作", Right = 1 } };
            Assert.True(user.IsHaveRight("Approval"));
            // The lookup matches on the Name as well as the ID.
            Assert.True(user.IsHaveRight("审批操作"));
            Assert.False(user.IsHaveRight("LogManagement"));
        }

        [Fact]
        public void PermissionComparers_TellDuplicatesByTheirKeyFields()
        {
            var perms = new[]
            {
                new CooperationPermissionModel { DataID = "d", ProjectID = "p", Account = "u" },
                new CooperationPermissionModel { DataID = "d", ProjectID = "p", Account = "u" },
                new CooperationPermissionModel { DataID = "d", ProjectID = "p", Account = "v" },
            };
            // The first two records agree on DataID, ProjectID and Account, and the third differs
            // only in Account, so two remain.
            Assert.Equal(2, perms.Distinct(new PermissionEqualityCompare()).Count());

            var pkgs = new[]
            {
                new CooperationPackagePermissionModel { ID = "1" },
                new CooperationPackagePermissionModel { ID = "1" },
                new CooperationPackagePermissionModel { ID = "2" },
            };
            // Package permissions compare by ID, so the duplicate 1 collapses and two remain.
            Assert.Equal(2, pkgs.Distinct(new PackagePermissionEqualityCompare()).Count());
        }

        [Fact]
        public void UserManageData_CreateData_KeepsOnlyTheDate_AndBadTextGivesMinValue()
        {
            var user = new UserManageData { CreateTime = new DateTime(2021, 3, 4, 15, 20, 0) };
            // The text keeps only the date in year-month-day form and drops the time of day.
            Assert.Equal("2021-03-04", user.CreateData);

            // Writing the text back sets CreateTime to midnight of that date.
            user.CreateData = user.CreateData;
            Assert.Equal(new DateTime(2021, 3, 4), user.CreateTime);

            // Text that cannot be parsed gives DateTime.MinValue rather than an exception.
            user.CreateData = "not a date";
            Assert.Equal(DateTime.MinValue, user.CreateTime);
        }
    }
}
