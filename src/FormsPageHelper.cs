using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SolmeTix.Extended.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Easely manage your pages.
    /// </summary>
    public static class FormsPageHelper
    {
        /// <summary>
        /// Maps a markup name to a manifest resource name and is consulted before scanning all
        /// resources.
        /// </summary>
        private static readonly Dictionary<string, string> XamlResources = new Dictionary<string, string>();

        /// <summary>
        /// Attempts to find and instanciate cell by name.
        /// First lookups for cell in signature, then loads from xaml.
        /// </summary>
        public static ViewCell InstantiateViewWithPrefix(string name, string prefix)
        {
            // A compiled cell type takes precedence, and its markup is looked up only when no type
            // is found, e.g. prefix "Cell" and name "Item" give "Cell_Item".
            var cellType = PageHelper.FindAbstractViewType(name, prefix);
            if (cellType != null) return (ViewCell)Activator.CreateInstance(cellType);

            return new ViewCell().LoadFromXaml(LoadXamlSourceByName(prefix + "_" + name));
        }

        /// <summary>
        /// Creates page from ViewModel.
        /// Attempts to find page by name with signature "page", if it's not existing - loads from xaml
        /// </summary>
        public static BindableContentPage InstantiatePage(Type viewModelType)
        {
            var page = InstantiatePage(PageHelper.GetPageViewModelName(viewModelType));
            // The page keeps the view model type, since a page loaded from markup alone does not
            // identify it.
            page.ProvidedViewModelType = viewModelType;

            return page;
        }

        /// <summary>
        /// Creates page from ViewModel.
        /// Attempts to find page by name with signature "page", if it's not existing - loads from xaml
        /// </summary>
        public static BindableContentPage InstantiatePage<T>() where T : ExtendedPageVM, new()
        {
            var page = InstantiatePage(PageHelper.GetPageViewModelName<T>());
            page.ProvidedViewModelType = typeof(T);
            return page;
        }

        public static BindableContentPage InstantiatePage(string name)
        {
            var pageType = FindPageViewType(name);
            if (pageType != null) return (BindableContentPage)Activator.CreateInstance(pageType);

            return new BindableContentPage().LoadFromXaml(LoadXamlSourceByName(name));
        }

        public static string LoadXamlSourceByName(string name)
        {
            // Resources are read from the assembly of the running Application subclass, not from
            // this library.
            var assembly = Xamarin.Forms.Application.Current.GetType().GetTypeInfo().Assembly;

            string targetResource = null;
            string likelyFilename = name + ".xaml";

            // The first registered resource whose path names "<name>.xaml" itself, in any folder,
            // wins: "Views/Login.xaml" or "Login.xaml" for "Login", never "OtherLogin.xaml".
            foreach (var res in assembly.GetCustomAttributes<XamlResourceIdAttribute>())
            {
                if (res.Path == likelyFilename || res.Path.EndsWith("/" + likelyFilename))
                {
                    targetResource = res.ResourceId;
                    break;
                }
            }

            // This fallback runs only when no resource id attribute matched.
            if (targetResource.IsNullOrEmpty())
            {
                if (XamlResources.TryGetValue(name, out targetResource))
                {
                    var result = ReadResourceAsXaml(assembly, targetResource);
                    if (result != null) return result;
                }

                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    if (ResourceMatchesFilename(assembly, resource, likelyFilename))
                    {
                        var result = ReadResourceAsXaml(assembly, resource);
                        if (result != null) return result;
                    }
                }
            }
            else
            {
                using (var targetStream = assembly.GetManifestResourceStream(targetResource))
                {
                    if (targetStream != null)
                    {
                        using (var targetReader = new StreamReader(targetStream))
                        {
                            return targetReader.ReadToEnd();
                        }
                    }
                }
            }

            // A missing resource always ends in this exception, never a null return.
            throw new Exception("There is no resource with name " + name + ".xaml");
        }

        private static bool ResourceMatchesFilename(Assembly assembly, string resource, string filename)
        {
            // Some platforms throw PlatformNotSupportedException for resource info, and then only
            // the name-based checks apply.
            try
            {
                var info = assembly.GetManifestResourceInfo(resource);
                if (!string.IsNullOrEmpty(info.FileName) &&
                    string.Compare(info.FileName, filename, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            catch (PlatformNotSupportedException)
            {
            }

            // Embedded names are usually dot-qualified, so "App.Views.Main.xaml" matches
            // "Main.xaml"; the leading dot keeps "XMain.xaml" from matching.
            if (resource.EndsWith("." + filename, StringComparison.OrdinalIgnoreCase) ||
                string.Compare(resource, filename, StringComparison.OrdinalIgnoreCase) == 0) return true;

            return false;
        }

        private static string ReadResourceAsXaml(Assembly assembly, string likelyTargetName)
        {
            using (var resourceStream = assembly.GetManifestResourceStream(likelyTargetName))
            using (var reader = new StreamReader(resourceStream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reflectivly lookups view type by it's ViewModel type name.
        /// </summary>
        public static Type FindPageViewType(string typeName)
        {
            return PageHelper.FindPageViewType(typeName, "page");
        }

        /// <summary>
        /// Returns a new NavigationPage with given page as a root view
        /// </summary>
        public static NavigationPage WrapInNavigation(this Page page)
        {
            return new NavigationPage(page);
        }
    }
}
