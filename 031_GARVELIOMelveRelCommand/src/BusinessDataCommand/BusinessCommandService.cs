/*
 * Turns change notifications raised through SingleApp into business command objects and records
 * them in one shared history. A lazily created singleton owns a single BusinessHistoryOper.
 * DataCollectorBinding subscribes the private handlers to SingleApp's refresh delegates; each
 * handler builds a command from the event arguments and passes it through ExecuteCommand to the
 * history's ExecuteAndAddCommand. Every handler first checks IsTriggerCommand, so clearing that
 * flag lets changes pass without being recorded. BeginCommandSet and EndCommandSet hand
 * aggregation to the history, and DataCollectorRelease removes the subscriptions.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    public class BusinessCommandService
    {
        /// <summary>
        /// The only state behind IsSubscribeCommand, BusinessCommands and every executed command;
        /// the service keeps no copies of its own.
        /// </summary>
        private BusinessHistoryOper _businessHistoryOper;


        /// <summary>
        /// Created on the first Instance call and returned unchanged on every later call.
        /// </summary>
        private static BusinessCommandService _instance;




        public BusinessHistoryOper BusinessHistoryOper
        {
            get { return _businessHistoryOper; }
        }



        /// <summary>
        /// Private so instances come only from Instance; IsTriggerCommand starts true, so changes
        /// are recorded as soon as the handlers are bound.
        /// </summary>
        private BusinessCommandService()
        {
            _businessHistoryOper = new BusinessHistoryOper();
            IsTriggerCommand = true;
        }

        public static BusinessCommandService Instance()
        {
            if (_instance == null)
            {
                _instance = new BusinessCommandService();
            }

            return _instance;
        }



        /// <summary>
        /// Pure pass-through: reads and writes go straight to the history object.
        /// </summary>
        public bool IsSubscribeCommand
        {
            get => this.BusinessHistoryOper.IsSubscribeCommand;
            set => this.BusinessHistoryOper.IsSubscribeCommand = value;
        }



        /// <summary>
        /// The setter replaces the history's list object itself rather than copying items into it.
        /// </summary>
        public List<IBusinessCommand> BusinessCommands
        {
            get => this.BusinessHistoryOper.Commands;
            set => this.BusinessHistoryOper.Commands = value;
        }

        /// <summary>
        /// Checked at the top of every handler below; while false, each handler returns before
        /// building a command.
        /// </summary>
        public bool IsTriggerCommand { get; set; }

        public void ExecuteCommand(IBusinessCommand command)
        {
            // A null command is rejected here, before the history sees it.
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            BusinessHistoryOper.ExecuteAndAddCommand(command);
        }
        /// <summary>
        /// Delegates to the history's BeginAggregatingCommands; how commands executed afterwards
        /// are grouped is decided there.
        /// </summary>
        public void BeginCommandSet()
        {
            BusinessHistoryOper.BeginAggregatingCommands();
        }
        public void EndCommandSet()
        {
            BusinessHistoryOper.EndAggregatingCommands();
        }

        public void CommandResetting()
        {
            // Only M_AggIndex is reset to zero; no other history state is touched.
            BusinessHistoryOper.M_AggIndex = 0;
        }


        public void DataCollectorBinding()
        {
            // Removing before adding keeps exactly one subscription per handler, so calling
            // DataCollectorBinding twice does not make each change record two commands.
            SingleApp.RefreshAddDataItemAction -= AddDataItem;
            SingleApp.RefreshAddDataItemAction += AddDataItem;

            SingleApp.RefreshPropertyDataAction -= ModifyProperty;
            SingleApp.RefreshPropertyDataAction += ModifyProperty;

            SingleApp.RefreshAddRelationAction -= AddDataRelation;
            SingleApp.RefreshAddRelationAction += AddDataRelation;

            SingleApp.RefreshRemoveRelationAction -= DeleteDataRelations;
            SingleApp.RefreshRemoveRelationAction += DeleteDataRelations;

            SingleApp.RefreshRemoveDataItemAction -= DeleteDataItem;
            SingleApp.RefreshRemoveDataItemAction += DeleteDataItem;

            SingleApp.DataItemFieldUpdateAction -= DataItemFieldUpdateAction;
            SingleApp.DataItemFieldUpdateAction += DataItemFieldUpdateAction;
            // A data item's field changes (name, owner, ...) reach DataItemFieldUpdateAction only through this binding.
            SingleApp.BindingEvent();

            SingleApp.RefreshAddElementAction -= RefreshAddElementAction;
            SingleApp.RefreshAddElementAction += RefreshAddElementAction;

            SingleApp.RefreshRemoveElementAction -= RefreshRemoveElementAction;
            SingleApp.RefreshRemoveElementAction += RefreshRemoveElementAction;

            SingleApp.RefreshModifyElementAction -= RefreshModifyElementAction;
            SingleApp.RefreshModifyElementAction += RefreshModifyElementAction;

            SingleApp.RefreshUpdateImageAction -= RefreshUpdateImageAction;
            SingleApp.RefreshUpdateImageAction += RefreshUpdateImageAction;
        }

        /// <summary>
        /// Unsubscribes the same handlers that DataCollectorBinding adds; removing one that is not
        /// subscribed does nothing.
        /// </summary>
        public void DataCollectorRelease()
        {
            SingleApp.RefreshAddDataItemAction -= AddDataItem;
            SingleApp.RefreshPropertyDataAction -= ModifyProperty;
            SingleApp.RefreshAddRelationAction -= AddDataRelation;
            SingleApp.RefreshRemoveRelationAction -= DeleteDataRelations;
            SingleApp.RefreshRemoveDataItemAction -= DeleteDataItem;
            SingleApp.DataItemFieldUpdateAction -= DataItemFieldUpdateAction;
            SingleApp.RefreshAddElementAction -= RefreshAddElementAction;
            SingleApp.RefreshRemoveElementAction -= RefreshRemoveElementAction;
            SingleApp.RefreshModifyElementAction -= RefreshModifyElementAction;
            SingleApp.RefreshUpdateImageAction -= RefreshUpdateImageAction;
        }



        #region DataCollector 

        /// <summary>
        /// Unlike the other handlers, a null data item is not filtered here and goes straight into
        /// the command.
        /// </summary>
        private void AddDataItem(DataItem data)
        {
            if (IsTriggerCommand)
            {
                CreateBusinessDataCommand command = new CreateBusinessDataCommand(data);
                ExecuteCommand(command);
            }
        }

        /// <summary>
        /// eles and rels are turned into lists with ToList, so both arrays must be non-null
        /// whenever data is non-null.
        /// </summary>
        private void DeleteDataItem(DataItem data, ElementItem[] eles, DataRelation[] rels, BusinessModel business)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            // A null data item is dropped silently, so no command is recorded.
            if (data == null)
            {
                return;
            }

            DeleteBusinessDataCommand command = new DeleteBusinessDataCommand(data, eles.ToList(), rels.ToList());
            ExecuteCommand(command);
        }


        private void AddDataRelation(DataRelation rel, BusinessModel business)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            CreateBusinessRelationCommand command = new CreateBusinessRelationCommand(rel, business);
            ExecuteCommand(command);
        }



        /// <summary>
        /// oldValue is passed along with the property so the command carries the value from before
        /// the change.
        /// </summary>
        private void ModifyProperty(DataItem data, DataProperty property, string oldValue)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            ModifyPropertyCommand command = new ModifyPropertyCommand(data, property, oldValue);
            ExecuteCommand(command);
        }


        private void DeleteDataRelations(DataRelation[] rels, BusinessModel business)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            // Null or empty arrays are dropped, so the history never gets a relation-delete
            // command with nothing in it.
            if (rels == null || rels.Length == 0)
            {
                return;
            }

            DeleteBusinessRelationCommand command = new DeleteBusinessRelationCommand(rels.ToList(), business);
            ExecuteCommand(command);
        }

        #endregion







        #region 业务数据库独有方法
        /// <summary>
        /// Handles the field changes that SingleApp.BindingEvent routes here, keeping both the new
        /// and old text values.
        /// </summary>
        private void DataItemFieldUpdateAction(DataItem dataItem, string property, string newValue, string oldValue)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            ModifySpecialPropertyCommand command = new ModifySpecialPropertyCommand(dataItem, property, newValue, oldValue);
            ExecuteCommand(command);
        }


        private void RefreshRemoveElementAction(ElementItem[] elementItems, MapSetModel mapSet)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            // elementItems must be non-null because ToList is called on it directly.
            RemoveElementItemCommand command = new RemoveElementItemCommand(elementItems.ToList(), mapSet);
            ExecuteCommand(command);
        }


        private void RefreshAddElementAction(ElementItem elementItem, MapSetModel mapSet)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            AddElementCommand command = new AddElementCommand(elementItem, mapSet);
            ExecuteCommand(command);
        }


        /// <summary>
        /// The command receives the element both after and before the change, in that order after
        /// the map set.
        /// </summary>
        private void RefreshModifyElementAction(MapSetModel mapSet, ElementItem newElement, ElementItem oldElement)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            ModifyElementItemCommand command = new ModifyElementItemCommand(mapSet, newElement, oldElement);
            ExecuteCommand(command);
        }


        /// <summary>
        /// The image is identified only by id, and both the new and old byte arrays go to the
        /// command as given.
        /// </summary>
        private void RefreshUpdateImageAction(string id, byte[] newBytes, byte[] oldBytes)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            ModifyImageCommand command = new ModifyImageCommand(id, newBytes, oldBytes);
            ExecuteCommand(command);
        }


        /// <summary>
        /// Takes a list and passes it to the command without converting it.
        /// </summary>
        private void RefreshAddRelationListAction(List<DataRelation> rels, BusinessModel mapSet)
        {
            if (!IsTriggerCommand)
            {
                return;
            }

            CreateBusinessRelationsCommand command = new CreateBusinessRelationsCommand(rels, mapSet);
            ExecuteCommand(command);
        }
        #endregion




    }
}
