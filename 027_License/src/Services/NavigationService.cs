/*
 * Keeps one shared stack of view-model objects. NavigateTo builds a new object of the requested
 * type and pushes it, while GoBack pops the top entry but always leaves at least one. Instance
 * creates the shared service on first access and returns the same object afterwards.
 */
using System;
using System.Collections.Generic;

namespace License.Services
{
    public class NavigationService
    {
        public readonly Stack<object> _viewModelStack = new();
        private static NavigationService? instance;
        public NavigationService()
        {
        }
        /// <summary>
        /// 导航实例
        /// </summary>
        public static NavigationService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NavigationService();
                }
                return instance;
            }
        }

        /// <summary>
        /// 导航到指定页面
        /// </summary>
        public void NavigateTo<TViewModel>() where TViewModel : class
        {
            // This needs a public parameterless constructor on TViewModel, or Activator throws.
            var viewModel = Activator.CreateInstance(typeof(TViewModel));
            _viewModelStack.Push(viewModel);
        }

        public void GoBack()
        {
            // With zero or one entry nothing is removed, so the first page pushed stays.
            if (_viewModelStack.Count > 1)
            {
                _viewModelStack.Pop();
                _viewModelStack.Peek();
            }
        }
    }

}
