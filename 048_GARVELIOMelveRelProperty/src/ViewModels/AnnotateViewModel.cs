/*
 * Shows a list of notes one at a time, with a position label, previous/next navigation, and
 * commands to add and delete notes. ShowAnnotate fetches all notes and then calls InitData.
 * InitData loads the user list, which turns each note's Noter into a display name, and then
 * selects the first note. The shown note is tracked as a model reference and as a 1-based position
 * in _currentIndex. SetButtonState takes a 0-based index, so callers pass _currentIndex - 1.
 * Navigation finds the position again with IndexOf, while create and delete adjust _currentIndex
 * directly.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.DataService;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class AnnotateViewModel : ViewModelBase
    {
        /// <summary>
        /// Author lookup searched by ActiveNote without a null check, so InitData must fill it
        /// before any note is shown.
        /// </summary>
        private List<CooperationUserModel> _userModels;
        private CooperationNoteModel _currentNoteModel;
        /// <summary>
        /// 1-based position of the shown note, or 0 when nothing is shown; it feeds the "n/total"
        /// text in OrderText.
        /// </summary>
        private int _currentIndex = 0;

        /// <summary>
        /// Assigned by ShowAnnotate or by the caller, and must be set before InitData runs because
        /// InitData reads it.
        /// </summary>
        public List<CooperationNoteModel> NoteModels { get; set; }

        private string orderText;
        public string OrderText
        {
            get => orderText;
            set => this.RaiseAndSetIfChanged(ref orderText, value);
        }

        private string userName;
        public string UserName
        {
            get => userName;
            set => this.RaiseAndSetIfChanged(ref userName, value);
        }

        private string dateText;
        public string DateText
        {
            get => dateText;
            set => this.RaiseAndSetIfChanged(ref dateText, value);
        }

        private string content;
        public string Content
        {
            get => content;
            set => this.RaiseAndSetIfChanged(ref content, value);
        }
        private bool previousEnabled;
        public bool PreviousEnabled
        {
            get => previousEnabled;
            set => this.RaiseAndSetIfChanged(ref previousEnabled, value);
        }

        private bool nextEnabled;
        public bool NextEnabled
        {
            get => nextEnabled;
            set => this.RaiseAndSetIfChanged(ref nextEnabled, value);
        }

        public ReactiveCommand<Unit, Unit> CreateCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteCommand { get; }
        public ReactiveCommand<Unit, Unit> PreviousCommand { get; }
        public ReactiveCommand<Unit, Unit> NextCommand { get; }

        /// <summary>
        /// CreateClick and DelClick are async void, so their commands finish before the awaited
        /// dialog or delete call completes.
        /// </summary>
        public AnnotateViewModel()
        {
            this.CreateCommand = ReactiveCommand.Create(CreateClick);
            this.DeleteCommand= ReactiveCommand.Create(DelClick);
            this.PreviousCommand= ReactiveCommand.Create(PreviousClick);
            this.NextCommand= ReactiveCommand.Create(NextClick);
        }

        public async Task InitData()
        {
            this._currentNoteModel = null;
            this._userModels = new List<CooperationUserModel>();
            this._userModels = await CooperatingServiceProxyer.Instance().FindAllUsers();

            if (NoteModels?.Count > 0)
            {
                this._currentNoteModel = NoteModels[0];
                // Position 1 for display, while SetButtonState receives the 0-based index 0.
                this._currentIndex = 1;
                ActiveNote(this._currentNoteModel, $"{_currentIndex}/{NoteModels.Count}");
                this.SetButtonState(0);
            }
            else
            {
                this.ClearUI();
            }
        }

        public async Task ShowAnnotate()
        {
            this.NoteModels = await CooperatingServiceProxyer.Instance().FindAllNotes();
            await this.InitData();
        }

        /// <summary>
        /// SetButtonState(0) turns Previous off and leaves Next on only when the list holds at
        /// least two notes.
        /// </summary>
        private void ClearUI()
        {
            this.UserName = string.Empty;
            this.DateText = string.Empty;
            this.OrderText = string.Empty;
            this.Content = string.Empty;
            this.SetButtonState(0);
        }

        /// <summary>
        /// Expects a 0-based index. With 3 notes, index 0 gives Previous off and Next on, and index
        /// 2 gives Previous on and Next off. Index -1 turns Previous off, and index 3 turns Next
        /// off.
        /// </summary>
        private void SetButtonState(int index)
        {
            this.PreviousEnabled = true;
            this.NextEnabled = true;
            if (index <= 0)
            {
                this.PreviousEnabled = false;
            }

            if (this.NoteModels == null ||this.NoteModels.Count == 0 || index >= this.NoteModels.Count-1)
            {
                this.NextEnabled = false;
            }
        }
        /// <summary>
        /// ClearUI also resets the buttons to the first-note state, so callers showing a later note
        /// call SetButtonState afterwards. UserName becomes null when no user ID matches Noter.
        /// </summary>
        private void ActiveNote(CooperationNoteModel model, string strOrder)
        {
            this.ClearUI();
            this.OrderText = strOrder;
            this.UserName = this._userModels.Find(o => o.ID == model.Noter)?.Name;
            this.DateText = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            this.Content = model.Content;
        }


        private async void CreateClick()
        {
            var viewModel = new CreateNodeViewModel();

            var v = new  GARVELIO.MelveRel.Property.Views.CreateNodeView(viewModel);

            var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            
            // Only an OK result changes the list; any other result leaves the list and the display
            // as they were.
            if (await v.ShowDialog<Ursa.Controls.DialogResult>(lifetime?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                if (NoteModels == null) 
                    NoteModels = new List<CooperationNoteModel>();
                NoteModels.Add(viewModel.NoteModel);
                // With nothing shown, the new note becomes current at position 1. Otherwise the
                // display stays on the current note and only the total in OrderText grows.
                if (this._currentNoteModel == null)
                {
                    this._currentIndex = 1;
                    this._currentNoteModel = viewModel.NoteModel;
                    this.ActiveNote(this._currentNoteModel, $"{_currentIndex}/{NoteModels.Count}");
                }
                else
                {
                    this.OrderText = $"{_currentIndex}/{NoteModels.Count}";
                }

                this.SetButtonState(_currentIndex-1);
            }
        }

        private async void DelClick()
        {
            if (this._currentNoteModel == null)
                return;
            var delId = this._currentNoteModel.Id;
            var result = await CooperatingServiceProxyer.Instance().DeleteNote(this._currentNoteModel.Id);
            // A failed delete leaves the local list and the display untouched.
            if (!result)
            {
                return;
            }
            NoteModels.RemoveAll(o => o.Id == delId);
            // Only deleting the last note moves the position back. With 3 notes at 3/3, the count
            // drops to 2, so the position becomes 2 and "2/2" is shown. At 2/3, the position stays
            // 2 and the former third note is shown as "2/2".
            if (NoteModels.Count < this._currentIndex)
            {
                this._currentIndex--;
            }

            // Reaches 0 only when the delete emptied the list.
            if (this._currentIndex <= 0)
            {
                this._currentNoteModel = null;
                this.ClearUI();
            }
            else
            {
                var next = NoteModels[this._currentIndex - 1];
                ActiveNote(next, $"{_currentIndex}/{NoteModels.Count}");
                _currentNoteModel = next;
                this.SetButtonState(_currentIndex - 1);
            }
        }

        private void PreviousClick()
        {
            // The position comes from IndexOf on the current reference rather than from
            // _currentIndex, so the current model must still be in the list.
            var index = this.NoteModels.IndexOf(_currentNoteModel);
            var preIndex = index - 1;
            if (preIndex >= 0)
            {
                var preModel = NoteModels[preIndex];
                this.ActiveNote(preModel, $"{preIndex+1}/{NoteModels.Count}");
                this._currentNoteModel = preModel;
                // index is preIndex + 1, the 1-based position of the newly shown note. Moving back
                // from 0-based 2 shows item 1 as "2/n" and stores 2.
                this._currentIndex = index;
            }
            // Runs even when no move happened, so the buttons always match preIndex.
            this.SetButtonState(preIndex);
        }

        private void NextClick()
        {
            var index = this.NoteModels.IndexOf(_currentNoteModel);
            var nextIndex = index + 1;
            if (nextIndex <= NoteModels.Count - 1)
            {
                var nextModel = NoteModels[nextIndex];
                this.ActiveNote(nextModel, $"{nextIndex + 1}/{NoteModels.Count}");
                this._currentNoteModel = nextModel;
                // Moving forward from 0-based 0 shows item 1 as "2/n" and stores position 2.
                this._currentIndex = nextIndex+1;
            }
            this.SetButtonState(nextIndex);
        }
    }    
}
