/*
 * A MEF-exported item that binds a command to category navigation: invoking ExecuteTopic with a
 * category name calls GotoCategory on the assigned LearnFlowViewModel. The constructor does not
 * set the ViewModel field, so the code that creates the item must assign it before the command
 * runs.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;

namespace LearnPL.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class CategoryActionItem
    {
        public LearnFlowViewModel ViewModel;

        private string _categoryName;

        public ICommand ExecuteTopic
        {
            get;
            set;
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                _categoryName = value;
            }
        }

        public bool NotLastItem
        {
            get;
            set;
        }

        [ImportingConstructor]
        public CategoryActionItem()
        {
            ExecuteTopic = new DelegateCommand<string>(ExecuteTopicCommand);
            // Items start out marked as not the last item; the code that builds them must clear
            // the flag on the final one.
            NotLastItem = true;
        }

        private void ExecuteTopicCommand(string param)
        {
            ViewModel.GotoCategory(param);
        }
    }
}
