/*
 * Defines the view models for the library's pages. The web, full-screen web and video pages carry
 * a title, a URL and a Back command that pops the navigation stack. The payment page reports its
 * result through a command. The public menu turns API menu data into categories and products, and
 * opens a product detail page when a product is chosen. Every command and subscription is added to
 * the base class's Disposables, so disposing the view model tears them all down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Evvoto.Mobile.Core.Models.Api;
using ReactiveUI;

namespace Evvoto.Mobile.Core.ViewModel
{
    public class WebViewModel : BaseViewModel
    {
        /// <summary>
        /// BackCommand awaits Navigation.Back and is disposed together with this view model. The
        /// same pattern is used by the other page view models below.
        /// </summary>
        public WebViewModel() => Back = BackCommand();

        public string Title { get; set; }
        public string Url { get; set; }
        public ReactiveCommand<Unit, Unit> Back { get; }
    }

    public class FullScreenWebViewModel : BaseViewModel
    {
        public FullScreenWebViewModel() => Back = BackCommand();

        public string Title { get; set; }
        public string Url { get; set; }
        public ReactiveCommand<Unit, Unit> Back { get; }
    }

    public class VideoModel : BaseViewModel
    {
        public VideoModel() => Back = BackCommand();

        public string Title { get; set; }
        public string Url { get; set; }
        public ReactiveCommand<Unit, Unit> Back { get; }
    }

    public class JudoWebViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts true, and only PaymentResponse sets it to false; nothing here sets it back to
        /// true.
        /// </summary>
        private bool _loading = true;

        public JudoWebViewModel()
        {
            // The payment page reports its result once, which ends the loading state.
            PaymentResponse = ReactiveCommand.Create<string, string>(data =>
            {
                Loading = false;
                // The reply passes through unchanged, so subscribers to the command get the raw
                // text the page sent.
                return data;
            }).DisposeWith(Disposables);
        }

        public string Source { get; set; }

        public bool Loading
        {
            get => _loading;
            set => this.RaiseAndSetIfChanged(ref _loading, value);
        }

        public ReactiveCommand<string, string> PaymentResponse { get; }
    }

    public class MenuProductViewModel
    {
        public string Description { get; set; }
        public string Price { get; set; }
        /// <summary>
        /// Fixed caption for a product's view action. The Load mapping never sets it, so every
        /// product keeps this default.
        /// </summary>
        public string View { get; set; } = "VIEW";
        public string ImageUrl { get; set; }
    }

    public class MenuCategoryViewModel
    {
        public string Description { get; set; }
        public List<MenuProductViewModel> Products { get; set; }
    }

    public class PublicOurMenuViewModel : BaseViewModel
    {
        private string _appName;
        private List<MenuCategoryViewModel> _categories;
        private MenuCategoryViewModel _selectedCategory;
        private List<MenuProductViewModel> _products;
        private MenuProductViewModel _selected;
        private string _selectedSite;

        public PublicOurMenuViewModel()
        {
            Back = BackCommand();
            // Load maps each ApiMenu to a category and each of its products to a product view
            // model. The decimal price is formatted as currency in the en-GB culture, so 4.5
            // becomes £4.50. A null list, or a menu whose products is null, makes the mapping
            // throw.
            Load = ReactiveCommand.Create<List<ApiMenu>>(menus =>
            {
                Categories = menus.Select(menu => new MenuCategoryViewModel
                {
                    Description = menu.description,
                    Products = menu.products.Select(product => new MenuProductViewModel
                    {
                        Description = product.description,
                        Price = product.price.ToString("C", CultureInfo.GetCultureInfo("en-GB")),
                        ImageUrl = product.imageUrl
                    }).ToList()
                }).ToList();
                // Picks the first category, or null for an empty list. The SelectedCategory
                // subscription then fills Products from it.
                SelectedCategory = Categories.FirstOrDefault();
            }).DisposeWith(Disposables);
            // WhenAnyValue emits the current value as soon as it is subscribed, so Products is set
            // to null at construction. After that, it follows every category change, and a null
            // category gives null Products.
            this.WhenAnyValue(x => x.SelectedCategory)
                .Subscribe(category => Products = category?.Products)
                .DisposeWith(Disposables);
            // Each non-null selection pushes a detail page holding that product. The selection is
            // not cleared, so picking the same product again raises no change and opens nothing.
            this.WhenAnyValue(x => x.Selected)
                .Where(product => product != null)
                .Subscribe(product => Navigation.Push(new PublicProductDetailViewModel { Product = product }))
                .DisposeWith(Disposables);
        }

        /// <summary>Names the embedded menu file the page reads.</summary>
        public string AppName
        {
            get => _appName;
            set => this.RaiseAndSetIfChanged(ref _appName, value);
        }

        public string SelectedSite
        {
            get => _selectedSite;
            set => this.RaiseAndSetIfChanged(ref _selectedSite, value);
        }

        public List<MenuCategoryViewModel> Categories
        {
            get => _categories;
            // Only Load replaces the categories.
            private set => this.RaiseAndSetIfChanged(ref _categories, value);
        }

        public MenuCategoryViewModel SelectedCategory
        {
            get => _selectedCategory;
            set => this.RaiseAndSetIfChanged(ref _selectedCategory, value);
        }

        public List<MenuProductViewModel> Products
        {
            get => _products;
            // Only the SelectedCategory subscription sets this, always to the chosen category's
            // own list.
            private set => this.RaiseAndSetIfChanged(ref _products, value);
        }

        public MenuProductViewModel Selected
        {
            get => _selected;
            set => this.RaiseAndSetIfChanged(ref _selected, value);
        }

        public ReactiveCommand<List<ApiMenu>, Unit> Load { get; }
        public ReactiveCommand<Unit, Unit> Back { get; }
    }

    public class PublicProductDetailViewModel : BaseViewModel
    {
        public PublicProductDetailViewModel()
        {
            Back = BackCommand();
            // The app observes SignUp to start its own registration.
            SignUp = ReactiveCommand.Create(() => { }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Filled in by PublicOurMenuViewModel's object initializer before the page is pushed, so
        /// it is set by the time the view binds.
        /// </summary>
        public MenuProductViewModel Product { get; set; }
        public ReactiveCommand<Unit, Unit> SignUp { get; }
        public ReactiveCommand<Unit, Unit> Back { get; }
    }
}
