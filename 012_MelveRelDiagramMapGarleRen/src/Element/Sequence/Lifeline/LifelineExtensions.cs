/*
 * Extension helpers for lifelines on a sequence diagram: ordering them by line x, stretching
 * non-frozen lifelines to a shared bottom, creating activation bars, and shifting attached
 * messages vertically. CreateActivation(lifeline, param) takes the bar rectangle from a diagram
 * value or computes it. It reuses an overlapping normal bar if there is one. Otherwise it goes
 * through the type overload to DoCreateActivation, which has the diagram create the shape and then
 * corrects its border points.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline
{
    using MelveRel.DiagramMap.GarleRen.Business.Import;
    using MelveRel.DiagramMap.GarleRen.Element.Common;
    using MelveRel.DiagramMap.Core.Common;
    using MelveRel.DiagramMap.Core.Model;
    using MelveRel.DiagramMap.Core.Model.Shape;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class LifelineExtensions
    {
        /// <summary>
        /// Shape type ids passed to the diagram; CreateActivation maps each ActivationType to one
        /// of them.
        /// </summary>
        private const string TYPE_ID_ACTIVATION = "2415";
        private const string TYPE_ID_DELETE_ACTIVATION = "2435";
        private const string TYPE_ID_INVISIBLE_ACTIVATION = "2434";

        public static int Compare(Lifeline a, Lifeline b)
        {
            return a.LineX.CompareTo(b.LineX);
        }

        public static List<Lifeline> GetLifelines(this IDiagram dgm)
        {
            return dgm.GetAllElement<Lifeline>(false);
        }

        public static Lifeline GetOtherLifeline(this IDiagram diagram, Lifeline lifeline)
        {
            // Returns the first lifeline, in GetAllElement order, that is a different instance
            // from the given one, or null if there is none.
            Lifeline[] source = diagram.GetAllElement<Lifeline>(false).Where<Lifeline>((s => !object.ReferenceEquals(s, lifeline))).ToArray<Lifeline>();
            if (source.Length != 0)
                return source[0];
            return null;
        }

        public static void LengthenLifelines(this IDiagram diagram)
        {
            // Lifelines with a frozen bottom are left out, so they neither move nor raise the
            // shared bottom.
            List<Lifeline> list = diagram.GetLifelines().Where<Lifeline>((Func<Lifeline, bool>)(s => !s.HasFrozenLineBottom)).ToList<Lifeline>();
            list.Lengthen();
        }


        public static List<Lifeline> SortByLocation(this List<Lifeline> lifelines)
        {
            if (lifelines.IsNotEmpty<Lifeline>())
                lifelines.Sort(new Comparison<Lifeline>(LifelineExtensions.Compare));
            return lifelines;
        }

        private static void Lengthen(this List<Lifeline> lifelines)
        {
            if (lifelines.IsNotEmpty<Lifeline>())
            {
                // The shared bottom is the largest optimal bottom, starting from 0. Optimal
                // bottoms of 300, 420 and 380 set all three lifelines to 420.
                double y = 0.0;
                foreach (Lifeline lifeline in lifelines)
                {
                    double optimalBottom = lifeline.GetOptimalBottom();
                    if (y < optimalBottom)
                        y = optimalBottom;
                }
                lifelines.SetBottom(y);
            }
        }

        public static void SetBottom(this List<Lifeline> lifelines, double bottom)
        {
            foreach (Lifeline lifeline in lifelines)
                lifeline.SetLineBottom(bottom, false);
            // One Invalidate on the first lifeline's diagram follows all the bottom changes; an
            // empty list skips it.
            if (lifelines.Count > 0)
                lifelines[0].Diagram.Invalidate();
        }

        /// <summary>
        /// 创建激活条
        /// </summary>
        /// <param name="lifeline"></param>
        /// <param name="creationParam"></param>
        /// <returns></returns>
        public static BarCreationResult CreateActivation(this Lifeline lifeline, BarCreationParam creationParam)
        {
            BarCreationResult creationResult = new BarCreationResult();
            Rect barRect = new Rect();
            // DoCreateActivation reads the same StartBar or EndBar key, so a preset value can fix
            // both the rectangle here and the shape's id, name, text and location there.
            string PropName = (creationParam.IsSource ? "StartBar" : "EndBar");
            //获取参数工厂的参数数据
            DActivationParam activationParam = lifeline.Diagram.GetValue(PropName) as DActivationParam;
            if (activationParam != null)
            {
                barRect = new Rect(activationParam.Location, activationParam.Size);
            }
            else
            {
                //计算[barRect]
                barRect = CalculateActivationRect(lifeline, creationParam);
            }
            //判断激活条是否相交
            Activation.Activation EndBar = GetIntersectedActivation(lifeline, barRect);
            // A new bar is made when no normal bar overlaps the rectangle, or when IsMandatory
            // forces it. Otherwise the overlapping bar is stretched up to the rectangle top and
            // returned, and Top reports the requested top rather than the bar's own.
            if (null == EndBar || creationParam.IsMandatory)
            {
                //创建激活条
                creationResult.Activation = CreateActivation(lifeline, creationParam.ActivationType, barRect, creationParam.IsNotifyCreation, creationParam.IsSource);
                if (creationResult.Activation != null)
                {
                    creationResult.IsCreateNew = true;
                    creationResult.Top = creationResult.Activation.Top;
                }
            }
            else
            {
                EndBar.ExpandTop(barRect.Top, false);
                creationResult.Activation = EndBar;
                creationResult.IsCreateNew = false;
                creationResult.Top = creationParam.Top;
            }
            return creationResult;
        }

        /// <summary>
        /// 根据(activation.barType)创建一个矩形(Rect)
        /// </summary>
        /// <param name="lifeline"></param>
        /// <param name="creationParam"></param>
        /// <returns></returns>
        private static Rect CalculateActivationRect(this Lifeline lifeline, BarCreationParam creationParam)
        {
            //计算高度
            creationParam.InitBarHeight(false);
            // Height is read below, so it relies on the InitBarHeight call above having run first.
            Point barLocation = lifeline.GetActivationLocation(creationParam.ActivationType, creationParam.Top);
            //根据类型指定其大小
            Size barSize = ExtendClass.EmptySize;
            // Normal bars are 10 wide and take the computed height, invisible bars are 10 by 10,
            // and delete bars are 20 by 20. Any other type keeps ExtendClass.EmptySize.
            switch (creationParam.ActivationType)
            {
                case ActivationType.Normal:
                    barSize = new Size(10, creationParam.Height);
                    break;
                case ActivationType.Invisible:
                    barSize = new Size(10, 10);
                    break;
                case ActivationType.Delete:
                    barSize = new Size(20, 20);
                    break;
            }
            return new Rect(barLocation, barSize);
        }

        public static Activation.Activation CreateActivation(this IShape parent, ActivationType activationType, Rect rect, bool notifyCreation, bool? isStart = null)
        {
            string activationTypeId = null;
            switch (activationType)
            {
                //添加激活
                case ActivationType.Normal:
                    activationTypeId = TYPE_ID_ACTIVATION;
                    break;
                //建立隐藏式激活
                case ActivationType.Invisible:
                    activationTypeId = TYPE_ID_INVISIBLE_ACTIVATION;
                    break;
                //创建删除激活
                case ActivationType.Delete:
                    activationTypeId = TYPE_ID_DELETE_ACTIVATION;
                    break;
            }
            // A type without a case leaves the id null, and nothing is created.
            if (activationTypeId != null)
            {
                return parent.DoCreateActivation(activationTypeId, rect, notifyCreation, isStart);
            }
            return null;
        }

        private static Activation.Activation DoCreateActivation(this IShape parent, string activationTypeId, Rect rect, bool notifyCreation, bool? isStart)
        {
            Activation.Activation activation = null;
            string id = null, Name = null, text = null, businessid = null;
            // With isStart set and a ShapeParam stored under StartBar or EndBar, that parameter
            // replaces the id, name, text, business id and rectangle. With isStart null, the
            // rectangle is used as given.
            if (isStart != null)
            {
                bool value = isStart.Value;
                string PropName = value ? "StartBar" : "EndBar";
                ShapeParam parameter = parent.Diagram.GetValue(PropName) as ShapeParam;
                if (null != parameter)
                {
                    id = parameter.ID;
                    Name = parameter.Name;
                    text = parameter.Text;
                    businessid = parameter.BusinessID;
                    rect = new Rect(parameter.Location, parameter.Size);
                }
            }
            //计算中心点
            Point pp = new Point((rect.Left + rect.Right) / 2.0, (rect.Top + rect.Bottom) / 2);
            ShapeCreatingParam creatingParam = new ShapeCreatingParam(id, Name, text, activationTypeId, pp)
            {
                Size = new Size(rect.Right - rect.Left, rect.Bottom - rect.Top),
                AttachID = parent.ID,
            };
            creatingParam.TriggerBusiness = notifyCreation;
            creatingParam.BusinessID = businessid;
            var list = parent.Diagram.CreateShapeElement(creatingParam);
            if (list.Length > 0)
            {
                activation = list[0] as Activation.Activation;
                Point[] points = rect.GetPoints();
                // When the created shape's scene points differ from the rectangle's corners, the
                // diagram's border points are set to those corners.
                if (null != activation && !activation.GetScenePos(false).IsEqual(points))
                {
                    parent.Diagram.UpdateBorderPoints(activation, points);
                }
            }
            return activation;
        }

        /// <summary>
        /// 获取相交的激活
        /// </summary>
        /// <param name="lifeline">生命线</param>
        /// <param name="rect">区域矩形</param>
        /// <returns>相交的激活条</returns>
        public static Activation.Activation GetIntersectedActivation(this Lifeline lifeline, Rect rect)
        {
            // Only normal bars are checked. Of those that intersect the rectangle, the first after
            // SortByLocation is returned; a null lifeline or no overlap gives null.
            List<Activation.Activation> list = lifeline?.GetActivations(ActivationType.Normal, false)?.Where(a => a.IsIntersectedWith(rect))?.SortByLocation();
            return list.IsNotEmpty() ? list[0] : null;
        }

        public static void MoveMessageVertically(this Lifeline life, double deltaY)
        {
            if (life == null || 0.0 == deltaY)
                return;
            List<Message.Message> list = life.GetLines().SelectAs<Message.Message>();
            if (list.IsNotEmpty<Message.Message>())
            {
                foreach (Message.Message message in list)
                {
                    // Each end is checked separately, so a message with both ends on this lifeline
                    // has both its source and its target distance moved.
                    if (life == ((IAttach)message.Start).AttachElem)
                        message.MoveSrcDistanceVer(deltaY);
                    if (life == ((IAttach)message.End).AttachElem)
                        message.MoveTrgDistanceVer(deltaY);
                }
            }
        }
    }
}
