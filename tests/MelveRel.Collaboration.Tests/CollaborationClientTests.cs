/*
 * Tests the collaboration client's logic without a live server. BuildTree turns flat branch,
 * revision and iteration lists into a tree sorted newest first, builds node names from indexes and
 * source fields, and looks up modifiers in the user list. The branch editor enables creation only
 * for a selected iteration. Login rejects a blank account before any call.
 * CooperationBll.CheckServerConnect checks that the address is IP:port and reports reachability
 * through ErrInfo.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Model;
using Xunit;

namespace MelveRel.Collaboration.Tests
{
    /// <summary>004's team client: the version tree, the login checks, the server address check.</summary>
    public class CollaborationClientTests
    {
        /// <summary>
        /// BuildTree resolves a Modifier id such as u1 to the display name given here.
        /// </summary>
        private static readonly List<CooperationUserModel> Users = new() { new CooperationUserModel { ID = "u1", Name = "张三" } };

        [Fact]
        public void BuildTree_NestsBranchRevisionIteration_NewestFirst_AndNamesTheVersion()
        {
            // b2 has the higher BranchIndex and the later ModifyTime, so it comes first. b1 has no
            // Name, so its label has no parenthesised part.
            var branchs = new List<CooperationBranchModel>
            {
                new() { ID = "b1", BranchIndex = 1, ModifyTime = new DateTime(2024, 1, 1) },
                new() { ID = "b2", BranchIndex = 2, Name = "评审", Modifier = "u1", ModifyTime = new DateTime(2024, 2, 1) },
            };
            // r9 refers to a branch that is not in the list. The assertions show it appears
            // nowhere: b2 has one revision and b1 has none.
            var revisions = new List<CooperationRevisionModel>
            {
                new() { ID = "r1", BranchId = "b2", Name = "4", FromBranch = "1", FromRevision = "3", FromIteration = "5" },
                new() { ID = "r9", BranchId = "gone" },
            };
            var iterations = new List<CooperationIterationModel>
            {
                new() { ID = "i1", RevisionId = "r1", IterationIndex = 1 },
                new() { ID = "i2", RevisionId = "r1", IterationIndex = 2 },
            };

            var tree = BranchManagementService.BuildTree(branchs, revisions, iterations, Users);

            // A branch label is the index, with the Name in parentheses when one is set.
            Assert.Equal(new[] { "分支2(评审)", "分支1" }, tree.Select(o => o.Name));
            Assert.Equal("张三", tree[0].Modifier);
            var revision = Assert.Single(tree[0].SubNodes);
            // Worked example: branch index 2 and revision Name 4 give 2.4. FromBranch 1,
            // FromRevision 3 and FromIteration 5 give from1.3(5).
            Assert.Equal("修订2.4(from1.3(5))", revision.Name);
            // Pid links each revision node to its branch node's Id.
            Assert.Equal(tree[0].Id, revision.Pid);
            // i2 comes before i1 because a higher IterationIndex sorts first.
            Assert.Equal(new[] { "i2", "i1" }, revision.SubNodes.Select(o => o.DataId));
            Assert.Equal("Iteration", revision.SubNodes[0].KindID);
            // An iteration's caption is the revision label with its own index in parentheses.
            Assert.Equal("修订2.4(2)", revision.SubNodes[0].Caption);
            Assert.Empty(tree[1].SubNodes);
        }

        [Fact]
        public void BuildTree_SourceIteration_IsTheRevisionsOrigin_ElseTheBranchs()
        {
            // Only r1 has its own FromIterationId, so r2's iteration falls back to the branch's
            // value.
            var branchs = new List<CooperationBranchModel> { new() { ID = "b1", FromIterationId = "fromBranch" } };
            var revisions = new List<CooperationRevisionModel>
            {
                new() { ID = "r1", BranchId = "b1", FromIterationId = "fromRevision" },
                new() { ID = "r2", BranchId = "b1" },
            };
            var iterations = new List<CooperationIterationModel>
            {
                new() { ID = "i1", RevisionId = "r1" },
                new() { ID = "i2", RevisionId = "r2" },
            };

            var nodes = BranchManagementService.BuildTree(branchs, revisions, iterations, Users)[0].SubNodes.SelectMany(o => o.SubNodes).ToList();

            Assert.Equal("fromRevision", nodes.Single(o => o.DataId == "i1").SourceIterationId);
            Assert.Equal("fromBranch", nodes.Single(o => o.DataId == "i2").SourceIterationId);
        }

        [AvaloniaFact]
        public void EditBranches_CreateCommands_NeedAnIterationSelected()
        {
            var vm = new EditBranchesViewModel();
            bool canCreate = true;
            // The assertion right after subscribing relies on CanExecute delivering its current
            // value as soon as the subscription starts.
            using var sub = vm.CreateBranchCommand.CanExecute.Subscribe(v => canCreate = v);
            Assert.False(canCreate);

            // A selected Revision node is not enough. Only an Iteration node enables creation.
            vm.SelectBranchEntity = new BranchEntity { KindID = "Revision" };
            Assert.False(canCreate);

            vm.SelectBranchEntity = new BranchEntity { KindID = "Iteration" };
            Assert.True(canCreate);
        }

        [Fact]
        public async Task LogIn_AsksForTheAccountBeforeCallingTheServer()
        {
            // An account of spaces counts as blank. The address has nothing listening, so getting
            // the account message instead of a connection error proves that the account is checked
            // first.
            var vm = new CooperationLogInViewModel { SelectedAddress = "127.0.0.1:1", Account = "  ", Password = "x" };

            await vm.OKCommand.Execute();

            Assert.Equal("请输入账号", vm.ErrorInfo);
        }

        [Fact]
        public void CheckServerConnect_WantsAnIpAndPort()
        {
            // A host name is rejected on format alone, since the address must be a literal IP with
            // a port.
            var bll = new CooperationBll { ServerAddress = "localhost:5000" };

            Assert.False(bll.CheckServerConnect());
            Assert.Equal("服务器地址格式不正确", bll.ErrInfo);
        }

        [Fact]
        public void CheckServerConnect_ReachesAListeningServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The listener is still open, so the connection succeeds and ErrInfo is left
                // empty.
                var bll = new CooperationBll { ServerAddress = $"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}" };

                Assert.True(bll.CheckServerConnect());
                Assert.Equal(string.Empty, bll.ErrInfo);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void CheckServerConnect_RefusedPortIsUnreachable()
        {
            // The port is taken free and then closed, so a connection to it is refused. The error
            // text names the full address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var bll = new CooperationBll { ServerAddress = $"127.0.0.1:{port}" };

            Assert.False(bll.CheckServerConnect());
            Assert.Equal($"服务器地址127.0.0.1:{port}连接不成功", bll.ErrInfo);
        }
    }
}
