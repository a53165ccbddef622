/*
 * Main window of a demo for the matrix control. The constructor subscribes to the control's click
 * and double-click events and logs whether each event carries a row, a column, a cell or nothing.
 * Menu handlers build sample trees and relations, cycle the arrow direction, swap axes, add, move
 * and sort nodes, and export images through the storage provider. AddData indexes the first 50
 * entries of the control's VerTree and HorTree node lists, so those trees must be filled first,
 * for example by AddTreeNode. The remaining private methods exercise Task creation, waiting,
 * exception aggregation and cancellation, and only write debug output.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MelveRel.Controls.Matrix.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Diagnostics;
using System.Threading;
using System.Reactive;
using ReactiveUI;
using System.CodeDom;
using System.Runtime;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Console = System.Console;
using Avalonia.Controls.Shapes;
using System.Diagnostics.Metrics;
using System.Threading.Channels;
using System.Diagnostics.SymbolStore;
using MelveRel.Controls.Matrix.Common;

namespace MelveRel.Controls.Matrix.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// AddRootNode1 reuses these two IDs for every "node1" and "node3" it creates. Those nodes
        /// therefore share an ID under both roots and in both lists, while every other node gets a
        /// fresh GUID.
        /// </summary>
        private string id1 = Guid.NewGuid().ToString();
        private string id3 = Guid.NewGuid().ToString();
       
        public MainWindow()
        {
            InitializeComponent();
            // The branch order matters. A row-only event is checked first, then a column-only
            // event. When both RowNode and ColNode are set, or both are null, the choice falls to
            // DataCell.
            matrixCtrl.ClickedMatrix += e =>
            {
                if (e.RowNode != null && e.ColNode == null)
                {
                    Debug.WriteLine("单击:选中行");
                }
                else if (e.RowNode == null && e.ColNode != null)
                {
                    Debug.WriteLine("单击:选中列");
                }
                else if (e.DataCell != null)
                {
                    Debug.WriteLine("单击:选中单元格");
                }
                else
                {
                    Debug.WriteLine("单击:空");
                }
            };

            // This uses the same classification as the single-click handler: row only, column
            // only, then DataCell, otherwise nothing.
            matrixCtrl.DoubleClickedMatrix += e =>
            {
                if (e.RowNode != null && e.ColNode == null)
                {
                    Debug.WriteLine("双击:选中行");
                }
                else if (e.RowNode == null && e.ColNode != null)
                {
                    Debug.WriteLine("双击:选中列");
                }
                else if (e.DataCell != null)
                {
                    Debug.WriteLine("双击:选中单元格");
                }
                else
                {
                    Debug.WriteLine("双击:空");
                }
            };
        }

        /// <summary>
        /// This builds two flat node lists and hands them to the control as its first and second
        /// arguments.
        /// </summary>
        private void AddTreeNode(object sender, RoutedEventArgs e) 
        {
            List<MatrixTreeNode> AddNode1 = new List<MatrixTreeNode>();
            for(int i = 0; i < 2; i++)
            {
                // With i = 0 and 1 this appends "root1" then "root2". Each call returns 51 nodes,
                // so the list holds 102.
                AddNode1.AddRange(AddRootNode1("root" + (i +1).ToString(), i));
            }

            List<MatrixTreeNode> AddNode2 = new List<MatrixTreeNode>();
            // This counts down, so the second list holds "root2" before "root1". Every call
            // creates new GUIDs, so the two lists share only id1 and id3.
            for(int i = 1; i >= 0; i--)
            {
                AddNode2.AddRange(AddRootNode1("root" + (i +1).ToString(), i));
            }

            this.matrixCtrl.AddMatrixTreeNode(AddNode1.ToArray(), AddNode2.ToArray());
        }

        /// <summary>
        /// This returns a flat array in which each child refers to its parent by the parent's ID
        /// rather than by nesting. The parent always precedes its children. The total is 1 root +
        /// 10 children + 10 under node2 + 10 under node5 + 10 under node2_2 + 10 under node2_2_2 =
        /// 51, which matches the list capacity.
        /// </summary>
        private MatrixTreeNode[] AddRootNode1(string name, int index)
        {
            List<MatrixTreeNode> AddNodeList = new List<MatrixTreeNode>(51);
            // The root uses the three-argument constructor and passes no parent ID. Every other
            // node passes its parent's ID first.
            var root = new MatrixTreeNode(Guid.NewGuid().ToString(), name, true);
            // child1 and child3 take the shared window-level IDs rather than new GUIDs.
            var child1 = new MatrixTreeNode(root.ID, id1, "node1");
            var child2 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node2", true);
            var child3 = new MatrixTreeNode(root.ID, id3, "node3");
            var child4 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node4");
            var child5 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node5");
            var child6 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node6");
            var child7 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node7");
            var child8 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node8");
            var child9 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node9");
            var child10 = new MatrixTreeNode(root.ID, Guid.NewGuid().ToString(), "node10");
            AddNodeList.Add(root);
            AddNodeList.Add(child1);
            AddNodeList.Add(child2);
            AddNodeList.Add(child3);
            AddNodeList.Add(child4);
            AddNodeList.Add(child5);
            AddNodeList.Add(child6);
            AddNodeList.Add(child7);
            AddNodeList.Add(child8);
            AddNodeList.Add(child9);
            AddNodeList.Add(child10);

            // Several of these nodes repeat the name "node2_2". Only their IDs distinguish them.
            var child2_1 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_1");
            var child2_2 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2", true);
            var child2_3 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_4 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_5 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_6 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_7 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_8 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_9 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            var child2_10 = new MatrixTreeNode(child2.ID, Guid.NewGuid().ToString(), "node2_2");
            AddNodeList.Add(child2_1);
            AddNodeList.Add(child2_2);
            AddNodeList.Add(child2_3);
            AddNodeList.Add(child2_4);
            AddNodeList.Add(child2_5);
            AddNodeList.Add(child2_6);
            AddNodeList.Add(child2_7);
            AddNodeList.Add(child2_8);
            AddNodeList.Add(child2_9);
            AddNodeList.Add(child2_10);

            var child5_1 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_1");
            var child5_2 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_2", true);
            var child5_3 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_3");
            var child5_4 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_4");
            var child5_5 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_5");
            var child5_6 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_6");
            var child5_7 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_7");
            var child5_8 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_8");
            var child5_9 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_9");
            var child5_10 = new MatrixTreeNode(child5.ID, Guid.NewGuid().ToString(), "node5_10");
            AddNodeList.Add(child5_1);
            AddNodeList.Add(child5_2);
            AddNodeList.Add(child5_3);
            AddNodeList.Add(child5_4);
            AddNodeList.Add(child5_5);
            AddNodeList.Add(child5_6);
            AddNodeList.Add(child5_7);
            AddNodeList.Add(child5_8);
            AddNodeList.Add(child5_9);
            AddNodeList.Add(child5_10);

            // This is the third level, under child2_2. Names from the sixth entry on repeat
            // "node2_2_5".
            var child2_2_1 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_1");
            var child2_2_2 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_2", true);
            var child2_2_3 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_3");
            var child2_2_4 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_4");
            var child2_2_5 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_5");
            var child2_2_6 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_5");
            var child2_2_7 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_5");
            var child2_2_8 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_5");
            var child2_2_9 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_5");
            var child2_2_10 = new MatrixTreeNode(child2_2.ID, Guid.NewGuid().ToString(), "node2_2_5");
            AddNodeList.Add(child2_2_1);
            AddNodeList.Add(child2_2_2);
            AddNodeList.Add(child2_2_3);
            AddNodeList.Add(child2_2_4);
            AddNodeList.Add(child2_2_5);
            AddNodeList.Add(child2_2_6);
            AddNodeList.Add(child2_2_7);
            AddNodeList.Add(child2_2_8);
            AddNodeList.Add(child2_2_9);
            AddNodeList.Add(child2_2_10);
            
            // This is the fourth level, under child2_2_2, and the deepest in the sample tree.
            var child2_2_2_1 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_1");
            var child2_2_2_2 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_2");
            var child2_2_2_3 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_3");
            var child2_2_2_4 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_4");
            var child2_2_2_5 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_5");
            var child2_2_2_6 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_6");
            var child2_2_2_7 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_7");
            var child2_2_2_8 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_8");
            var child2_2_2_9 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_9");
            var child2_2_2_10 = new MatrixTreeNode(child2_2_2.ID, Guid.NewGuid().ToString(), "node2_2_2_10");
            AddNodeList.Add(child2_2_2_1);
            AddNodeList.Add(child2_2_2_2);
            AddNodeList.Add(child2_2_2_3);
            AddNodeList.Add(child2_2_2_4);
            AddNodeList.Add(child2_2_2_5);
            AddNodeList.Add(child2_2_2_6);
            AddNodeList.Add(child2_2_2_7);
            AddNodeList.Add(child2_2_2_8);
            AddNodeList.Add(child2_2_2_9);
            AddNodeList.Add(child2_2_2_10);
            return AddNodeList.ToArray();
        }

        /// <summary>
        /// This starts work in three ways: an explicit Task.Start, Task.Run, and
        /// TaskFactory.StartNew. None of them is awaited, so the final log line can appear before
        /// any of the task messages.
        /// </summary>
        private void StartTask()
        {
            Debug.WriteLine("主线程开始");
            {
                Task task = new Task(() =>
                {
                    Debug.WriteLine("Task开启了一个线程, TheadId:" + Thread.CurrentThread.ManagedThreadId.ToString("00"));
                });
                task.Start();
            }

            {
                Task task = Task.Run(() =>
                {
                    Debug.WriteLine("Run开启了一个线程, TheadId:" + Thread.CurrentThread.ManagedThreadId.ToString("00"));
                });
            }

            {
                TaskFactory taskFactory = new TaskFactory();
                taskFactory.StartNew(() =>
                {
                    Debug.WriteLine("Factory开启了一个线程, TheadId:" + Thread.CurrentThread.ManagedThreadId.ToString("00"));
                });

            }

            {
                Console.WriteLine("Task.Delay Start");
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The continuation runs about 100 ms later on a pool thread. The stopwatch stops
                // right after scheduling, so the logged time covers only setting up the delay, not
                // the delay itself.
                Task.Delay(100).ContinueWith((s, x) =>
                       {
                           Debug.WriteLine($"ContinueWith中启动一个线程, TheadId:{Thread.CurrentThread.ManagedThreadId:00}");
                       }, null
                    );
                sw.Stop();
                Debug.WriteLine($"Task.Delay耗时:{sw.ElapsedMilliseconds}");
                Console.WriteLine("Task.Delay End");
            }
            Debug.WriteLine("主线程结束");
        }


        /// <summary>
        /// Task.Run with an async lambda returns a task that completes only when DoWork's delay
        /// ends. This means WaitAny really waits on the delays: 10000, 5000, 3000 and 1000 ms.
        /// </summary>
        private void TestTask()
        {
            List<Task> tasks = new List<Task>();
            Task task1 = Task.Run(() => DoWork("", 10000));
            Task task2 = Task.Run(() => DoWork("", 5000));
            Task task3 = Task.Run(() => DoWork("", 3000));
            Task task4 = Task.Run(() => DoWork("", 1000));

            tasks.Add(task1);
            tasks.Add(task2);
            tasks.Add(task3);
            tasks.Add(task4);
            // 等待任何一个任务完成
            int completedTaskIndex = Task.WaitAny(tasks.ToArray());

            Debug.WriteLine($"{completedTaskIndex} Task completed first.");

        }

        /// <summary>
        /// This logs timestamps with millisecond precision before and after the delay so the
        /// overlap between tasks can be seen. The taskName argument is empty in every call shown
        /// here.
        /// </summary>
        private async Task DoWork(string taskName, int delay)
        {
            Debug.WriteLine(taskName + " is Start.         " + DateTime.Now.ToString("HH:mm:ss.fff"));
            await Task.Delay(delay);
            Debug.WriteLine(taskName + " is completed.     " + DateTime.Now.ToString("HH:mm:ss.fff"));
        }


        /// <summary>
        /// These tasks are started but never waited on. Their exceptions are stored on the task
        /// objects and are not rethrown into this try block, so the catch only sees errors from
        /// starting the loop itself.
        /// </summary>
        private void ProcessException0()
        {
            try
            {
                for (int i = 0; i < 20; i++)
                {
                    // Copying i into a per-iteration local is needed because a for-loop variable
                    // is shared by all closures. Without the copy, the tasks could read a later
                    // value of i.
                    var tmp = $"{i}";
                    Task.Run(() =>
                    {
                        if (tmp.Equals("8"))
                        {
                            throw new Exception("因为k == 8,这里就异常了");
                        }

                        if (tmp.Equals("11"))
                        {
                            throw new Exception("因为k == 11,这里就异常了");
                        }

                        if (tmp.Equals("15"))
                        {
                            throw new Exception("因为k == 15,这里就异常了");
                        }
                    });
                }

            }catch(Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Unlike ProcessException0, this keeps every task and waits on all of them. Exceptions
        /// from the three faulting tasks (values 8, 11 and 15) then surface together.
        /// </summary>
        private void ProcessException()
        {
            try
            {
                List<Task> tasks = new List<Task>();

                for (int i = 0; i < 20; i++)
                {
                    var tmp = $"{i}";
                    var task = Task.Run(() =>
                    {
                        if (tmp.Equals("8"))
                        {
                            throw new Exception("因为k == 8,这里就异常了");
                        }
                        
                        if (tmp.Equals("11"))
                        {
                            throw new Exception("因为k == 11,这里就异常了");
                        }

                        if (tmp.Equals("15"))
                        {
                            throw new Exception("因为k == 15,这里就异常了");
                        }
                    });
                    tasks.Add(task);
                }

                // WaitAll throws an AggregateException once all 20 tasks finish, if any of them
                // faulted.
                Task.WaitAll(tasks.ToArray());
            }
            catch (AggregateException ae)
            {
                // Flatten unwraps any nested AggregateExceptions, so each message is logged once.
                foreach (var ex in ae.Flatten().InnerExceptions)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Any exception other than cancellation
        /// escapes to the synchronization context.
        /// </summary>
        private async void CancelThread1()
        {
            var cts = new CancellationTokenSource();
            var token = cts.Token;

            var longRunningTask = LongRunningOperationAsync(token);

            // 模拟等待一段时间后取消操作
            await Task.Delay(2000);
            // Each loop step takes about 500 ms, so cancelling at about 2000 ms stops the
            // operation after roughly four or five "Working..." lines.
            cts.Cancel();
            
            try
            {
                // Cancellation usually surfaces as a TaskCanceledException from the token-aware
                // Task.Delay, which is caught as its base type OperationCanceledException.
                await longRunningTask;
            }
            catch (OperationCanceledException ex)
            {
                Debug.WriteLine("Operation was canceled: " + ex.Message);
            }
        }
        /// <summary>
        /// This checks the token before each step and also passes it to Task.Delay. Cancellation is
        /// therefore noticed either between steps or in the middle of a wait.
        /// </summary>
        private async Task LongRunningOperationAsync(CancellationToken token)
        {
            for (int i = 0; i < 10; i++)
            {
                token.ThrowIfCancellationRequested();
                Debug.WriteLine($"Working... {i + 1}");
                await Task.Delay(500, token);
            }
            Debug.WriteLine("Operation completed.");
        }

        /// <summary>
        /// Tasks 0, 1 and 2 are queued before the token is cancelled at i == 2. On the next
        /// iteration, i == 3, the check below sees the request and the loop stops, so at most three
        /// tasks exist.
        /// </summary>
        private async void CancelThread()
        {
            var cts = new CancellationTokenSource();
            var tasks = new List<Task>();

            for (int i = 0; i < 10; i++)
            {
                if (cts.Token.IsCancellationRequested)
                {
                    Debug.WriteLine($"Cancellation requested at task {i}.");
                    break;
                }

                var taskId = i;
                // The token is passed both to Task.Run and to the body. A task that has not
                // started when Cancel runs is cancelled without running, and a running one throws
                // at its next check or delay.
                tasks.Add(Task.Run(async () => await ExecuteTaskAsync(taskId, cts.Token), cts.Token));
                if (i == 2)
                {
                    cts.Cancel();
                    Debug.WriteLine($"{i} Cancellation requested.");
                }
            }
            
            try
            {
                // WhenAll rethrows when a task fails. A cancelled task surfaces as an
                // OperationCanceledException, so "All done." is logged either way.
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
            {
                Debug.WriteLine("One or more tasks were canceled.");
            }

            Debug.WriteLine("All done.");
        }

        /// <summary>
        /// Each task does three 500 ms steps, checking the token before each step and passing it to
        /// the delay.
        /// </summary>
        private async Task ExecuteTaskAsync(int taskId, CancellationToken token)
        {
            for (int i = 0; i < 3; i++)
            {
                token.ThrowIfCancellationRequested();
                Debug.WriteLine($"Task {taskId} is working... {i + 1}");
                await Task.Delay(500, token);
            }

            Debug.WriteLine($"Task {taskId} completed.");
        }

        /// <summary>
        /// This registers a color per relation type and builds up to 400 relations between the
        /// vertical and horizontal trees. Any pair where either picked node is virtual is skipped.
        /// </summary>
        private void AddData(object? sender, RoutedEventArgs e)
        {
            string[] dataTypes = new string[] { "aaa", "bbb", "ccc"};
            this.matrixCtrl.AddRelationColor("aaa", Colors.Black, false);
            this.matrixCtrl.AddRelationColor("bbb", Colors.Red, true);
            this.matrixCtrl.AddRelationColor("ccc", Colors.Green, false);
            this.matrixCtrl.AddRelationColor("ddd", Colors.Yellow, true);

            

            List<DataRelation> relations = new List<DataRelation>();
            var treeColCount = this.matrixCtrl.VerTree.AllNodes.Count;
            var treeRowCount = this.matrixCtrl.HorTree.AllNodes.Count;

            for (int i = 0; i < 200; i++)
            {
                // Seeding each Random with i ^ 20 makes the picks repeat from run to run. For
                // example, i = 0 uses seed 20, i = 1 uses seed 21, and i = 20 uses seed 0.
                Random r = new Random(i ^ 20);
                // r.Next(50) yields 0 to 49, so both AllNodes lists need at least 50 entries or
                // the indexing below throws.
                var row = r.Next(50);
                var col = r.Next(50);

                var vNode = this.matrixCtrl.VerTree.AllNodes[row];
                if (vNode.IsVirtualNode)
                {
                    continue;
                }

                var hNode = this.matrixCtrl.HorTree.AllNodes[col];
                if (hNode.IsVirtualNode)
                {
                    continue;
                }

                // The type cycles aaa, bbb, ccc by i % 3. The vertical node ID is passed before
                // the horizontal one.
                relations.Add(new DataRelation(Guid.NewGuid().ToString(), "", dataTypes[i % 3], vNode.ID, hNode.ID));
            }

            for (int i = 0;i < 200; i++)
            {
                // The second pass uses seeds 500, 600, 700 and so on, giving picks different from
                // the first loop.
                Random r = new Random((i+5) * 100);
                var row = r.Next(50);
                var col = r.Next(50);

                var vNode = this.matrixCtrl.VerTree.AllNodes[row];
                if (vNode.IsVirtualNode)
                {
                    continue;
                }

                var hNode = this.matrixCtrl.HorTree.AllNodes[col];
                if (hNode.IsVirtualNode)
                {
                    continue;
                }

                // The argument order is reversed here: the horizontal node ID comes first. This
                // produces relations running the other way between the two trees.
                relations.Add(new DataRelation(Guid.NewGuid().ToString(), "", dataTypes[i % 3], hNode.ID, vNode.ID));
            }

            this.matrixCtrl.AddDataRelation(relations.ToArray());
        }

        /// <summary>
        /// This click counter is used only by AdjustDirection and cycles the direction modulo 3.
        /// </summary>
        int i = 0;
        /// <summary>
        /// Clicks cycle through three states. Click 1 (i % 3 == 1) sets RowToCol, click 2 sets
        /// ColtoRow, click 3 sets Both, and click 4 returns to RowToCol. The menu header shows the
        /// mode just applied.
        /// </summary>
        private void AdjustDirection(object? sender, RoutedEventArgs e)
        {
            // The cast guards against the handler being attached to something other than a
            // MenuItem, since the header is updated through it.
            MenuItem? me = sender as MenuItem;
            if(me == null)
            {
                return;
            }

            i++;
            if(i % 3 == 1)
            {
                me.Header = "从行到列";
                
                this.matrixCtrl.ChangeArrowDirection(Common.DirectioinType.RowToCol);
            }
            else if(i % 3 == 2)
            {
                me.Header = "从列到行";
                this.matrixCtrl.ChangeArrowDirection(Common.DirectioinType.ColtoRow);
            }
            else
            {
                me.Header = "双向";
                this.matrixCtrl.ChangeArrowDirection(Common.DirectioinType.Both);
            }
        }

        private void TreeSwap(object? sender, RoutedEventArgs e)
        {
            this.matrixCtrl.ChangeAxes();
        }


        /// <summary>
        /// This attaches the new node under the first entry of the vertical tree's Nodes. That
        /// collection must be non-empty, for example after AddTreeNode.
        /// </summary>
        private void AddVerTreeNode(object? sender, RoutedEventArgs e)
        {
            var node = new MatrixTreeNode(this.matrixCtrl.VerTree.Nodes[0].ID, Guid.NewGuid().ToString(), "新增节点");
            this.matrixCtrl.AddVerMatrixTreeNode(node);
        }

        /// <summary>
        /// This mirrors AddVerTreeNode for the horizontal tree, again assuming Nodes has at least
        /// one entry.
        /// </summary>
        private void AddHorTreeNode(object? sender, RoutedEventArgs e)
        {
            var node = new MatrixTreeNode(this.matrixCtrl.HorTree.Nodes[0].ID, Guid.NewGuid().ToString(), "新增节点");
            this.matrixCtrl.AddHorMatrixTreeNode(node);
        }

        /// <summary>
        /// SaveFilePickerAsync returns null when the dialog is dismissed, and in that case nothing
        /// is exported. LocalPath turns the picked URI into a file-system path.
        /// </summary>
        private async void ScreenDataExport(object? sender, RoutedEventArgs e)
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { SuggestedFileName = "aaa.png", DefaultExtension = "png" });
            if (file != null) this.matrixCtrl.ExportControlToImage(file.Path.LocalPath);
        }

        /// <summary>
        /// This is the same flow as ScreenDataExport, but it passes false as the control's second
        /// export argument.
        /// </summary>
        private async void AllDataExport(object? sender, RoutedEventArgs e)
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { SuggestedFileName = "aaa.png", DefaultExtension = "png" });
            if (file != null) this.matrixCtrl.ExportControlToImage(file.Path.LocalPath, false);
        }

        /// <summary>
        /// This resolves the window's TopLevel to reach its storage provider. It returns null when
        /// there is no TopLevel, when the dialog is cancelled (an empty result), or when the count
        /// is not exactly one.
        /// </summary>
        private async Task<Uri?> OpenWinForm()
        {
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel is null)
            {
                return null;
            }

            

            var newURl = topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
            {
                Title = "打开文件",
                AllowMultiple = false,
                FileTypeFilter = new List<FilePickerFileType>()
                {
                    new FilePickerFileType("png文件")
                    {
                        Patterns = new List<string>()
                        {
                            "*.png"
                        }
                    }
                }
            });
            await newURl;
            // The task has already been awaited, so reading Result here does not block.
            if (newURl.Result.Count == 1)
            {
                return newURl.Result[0].Path;
            }

            return null;
        }

        /// <summary>
        /// MoveUp and MoveDown differ only in the flag passed to MoveTreeNode: true for up, false
        /// for down.
        /// </summary>
        private void MoveUp(object? sender, RoutedEventArgs e)
        {
            this.matrixCtrl.MoveTreeNode(true);
        }

        private void MoveDown(object? sender, RoutedEventArgs e)
        {
            this.matrixCtrl.MoveTreeNode(false);
        }


        /// <summary>
        /// SortUp and SortDown differ only in the flag passed to SortTreeNode: true and false
        /// respectively.
        /// </summary>
        private void SortUp(object? sender, RoutedEventArgs e)
        {
            this.matrixCtrl.SortTreeNode(true);
        }

        private void SortDown(object? sender, RoutedEventArgs e)
        {
            this.matrixCtrl.SortTreeNode(false);
        }
    }
}
