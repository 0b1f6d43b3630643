/*
 * Shows the device records whose ComponentID compares equal to the container's ReferenceContainer
 * in a swipeable Syncfusion list. A row is deleted by swiping it and tapping the delete image, and
 * the send button pushes the records to the server through the sync service. Messages published
 * under "Notify" build up in a buffer; after a send, if any arrived, the user is offered removal
 * of local records that the server result did not include. Delete, send and refresh all reload the
 * filtered list and pass it to PrepareList, which rebinds the list on the main thread.
 * StateRoutine runs an update function and raises change events, ViewSwitcher toggles an activity
 * indicator against an image from those events, and IndexToColorConverter alternates row colours.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Notifications;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using ILocaService = NorsaLix.BaseKit.Services.ILocaService;
using IOnBoardingComponentService = NorsaLix.BaseKit.Services.IOnBoardingComponentService;
using ISynchService = NorsaLix.BaseKit.Services.ISynchService;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
	public class
		TransferDeviceView : ComponentView<TransferDeviceConatiner, TransferDeviceResponse,
			IOnBoardingComponentService>
	{
		/// <summary>
		/// Holds the list currently bound as ItemsSource. It stays null until the first PrepareList
		/// callback runs on the main thread, and itemIndex indexes into it.
		/// </summary>
		private List<DeviceRecord> _devices = null;
		protected SfListView _deviceView;
		protected OnBoardingLabel _noDeviceLabel;
		/// <summary>
		/// Collects notification lines from the moment the view is built until the next send clears
		/// it.
		/// </summary>
		private StringBuilder _messages;
		private OnBoardingButton _btnSend;

		protected ILocaService Loca { get; set; }

		/// <summary>
		/// Holds -1 when no row is swiped open. It is set when a swipe ends and reset when one
		/// starts, and Delete range-checks it before use.
		/// </summary>
		private int itemIndex = -1;

		public TransferDeviceView(TransferDeviceConatiner container) : base(container)
		{
			Loca = Resolver.Resolve<ILocaService>();
			_messages = new StringBuilder();
			// The view itself is the subscriber, and each InformationMessage adds one line; for
			// example, Title "A1" and Data "failed" give "Device A1: failed".
			MessagingCenter.Subscribe<InformationMessage>(this, "Notify", (x) =>
			{
				_messages.AppendLine($"Device {x.Title}: {x.Data}");
			});
		}

		/// <summary>
		/// The controls are built first because PrepareList's main-thread callback writes to
		/// _deviceView, _noDeviceLabel and _btnSend. The filtered devices are then loaded, and the
		/// service is asked to sync locations for the device group.
		/// </summary>
		protected override View OnCreateUIStructure(TransferDeviceConatiner container)
		{
			View result = CreateStatusView();
			var items = ComponentService.LoadAllDevices().Where(d => d.ComponentID.CompareTo(Container.ReferenceContainer) == 0).ToList();
			PrepareList(items);
			ComponentService.SynchLocations(Container.DeviceGroupID);
			return result;
		}

		/// <summary>
		/// When no service is registered, one instance is created, registered, initialised, and
		/// then registered again as ISynchService, so the send handler resolves the same object.
		/// </summary>
		protected override IOnBoardingComponentService InitComponent()
		{
			if (Resolver.Resolve<IOnBoardingComponentService>() == null)
			{
				var service = new OnBoardingComponentService();
				Resolver.Resolve<SimpleContainer>().Register<IOnBoardingComponentService>(service);
				Resolver.Resolve<IOnBoardingComponentService>().InitComponent();
				Resolver.Resolve<SimpleContainer>().Register<ISynchService>(service);
			}
			return base.InitComponent();
		}

		private void Delete()
		{
			// Deletion runs only when a row has been swiped open and its index is still inside the
			// current list. The delete happens with online mode switched off, online mode is
			// switched back on afterwards, and the filtered list is reloaded.
			if (_devices != null && itemIndex >= 0 && itemIndex < _devices.Count())
			{
				ComponentService.SwitchOnlineMode(false);
				ComponentService.DeleteEntry<DeviceRecord>(_devices[itemIndex]);
				ComponentService.SwitchOnlineMode(true);
				var items = ComponentService.LoadAllDevices().Where(d => d.ComponentID.CompareTo(Container.ReferenceContainer) == 0).ToList();
				PrepareList(items);
			}

			// Runs even when nothing was deleted, so the open swipe always closes.
			_deviceView.ResetSwipe(false);
		}

		void _deviceView_SwipeStarted(object sender, SwipeStartedEventArgs e)
		{
			itemIndex = -1;
		}

		void _deviceView_SwipeEnded(object sender, SwipeEndedEventArgs e)
		{
			itemIndex = e.ItemIndex;
		}

		/// <summary>
		/// Fires whenever the delete image gets a binding context and adds a tap recognizer to the
		/// image's parent that calls Delete. Delete picks the record through itemIndex, not through
		/// this context.
		/// </summary>
		private void DeleteImage_BindingContextChanged(object sender, EventArgs e)
		{
			var img = sender as Image;

			((sender as Image).Parent as View).GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					Delete();
				})
			});

			img.Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("Delete.png") : ImageSource.FromFile("Images/Delete.png");
		}

		private View CreateStatusView()
		{
			Loca = Resolver.Resolve<ILocaService>();
			var layout = new OnBoardingStackLayout(Container);
			_deviceView = new SfListView()
			{
				ItemTemplate = new DataTemplate(() =>
				{
					// Each row is a RelativeLayout with the ID at the top left, the location name
					// under it, and the group name to the right of the location name.
					RelativeLayout innerlayout = new RelativeLayout()
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Padding = new Thickness(0,10),
						Margin= new Thickness(10,0),
					};
					innerlayout.HeightRequest = 30;
					var idLabel = new OnBoardingLabel(Container)
					{
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};
					idLabel.SetBinding(Label.TextProperty, (new Binding("ID")));
					idLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));


					var deviceIDLabel = new OnBoardingLabel(Container)
					{
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					};
					deviceIDLabel.SetBinding(Label.TextProperty, (new Binding("DeviceGroupName")));
					deviceIDLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));


					var deviceLabel = new OnBoardingLabel(Container)
					{
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					};
					deviceLabel.SetBinding(Label.TextProperty, (new Binding("LocationName")));
					deviceLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

					innerlayout.Children.Add(idLabel,
						Constraint.RelativeToParent((parent) => { return 0; }),
						Constraint.RelativeToParent((parent) => { return 0; }));
					// Places the location label at x 0, directly under the ID label; an ID label
					// height of 24 puts it at y 24.
					innerlayout.Children.Add(deviceLabel,
						Constraint.RelativeToView(idLabel, (parent, sibling) => { return 0; }),
						Constraint.RelativeToView(idLabel, (parent, sibling) => { return sibling.Height; }));
					// Sits 10 units right of the location label's width, so a width of 80 gives x
					// 90, on the same y as the location label.
					innerlayout.Children.Add(deviceIDLabel,
						Constraint.RelativeToView(deviceLabel, (parent, sibling) => { return sibling.Width + 10; }),
						Constraint.RelativeToView(idLabel, (parent, sibling) => { return sibling.Height; }));


					// Binds to the item itself and passes the list as parameter, so the converter
					// can look up the row index and alternate the colours.
					innerlayout.SetBinding(View.BackgroundColorProperty,
						new Binding(".", converter: new IndexToColorConverter(), converterParameter: _deviceView));
					return innerlayout;
				}),
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
				Margin = new Thickness(10, 20, 10, 0),
				AllowSwiping = true,
				ItemSpacing = new Thickness(5, 0, 0, 0)

			};

			// Swipe start clears the remembered index and swipe end records it, so a tap on the
			// delete image acts on the row swiped last.
			_deviceView.SwipeStarted += _deviceView_SwipeStarted;
			_deviceView.SwipeEnded += _deviceView_SwipeEnded;
			// The right-swipe content is a red grid holding a centred 35 by 35 delete image.
			_deviceView.RightSwipeTemplate = new DataTemplate(() =>
			{
				var template = new Grid();
				template.BackgroundColor = Color.FromHex("#DC595F");
				template.HorizontalOptions = LayoutOptions.Fill;
				template.VerticalOptions = LayoutOptions.Fill;

				var innerLayout = new Grid()
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};

				var image = new Image()
				{
					BackgroundColor = Color.Transparent,
					HeightRequest = 35,
					WidthRequest = 35
				};
				image.Source = Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("Delete.png") : ImageSource.FromFile("Images/Delete.png");
				// The tap handler is wired only here, once the template instance receives its
				// binding context.
				image.BindingContextChanged += DeleteImage_BindingContextChanged;
				innerLayout.Children.Add(image);
				template.Children.Add(innerLayout);
				return template;
			});

			_btnSend = new OnBoardingButton(Container);
			_btnSend.Clicked += _btnSend_Clicked;
			_btnSend.Text = _languageService.GetText("TransferViewSend", "");
			_btnSend.HorizontalOptions = LayoutOptions.FillAndExpand;
			layout.Children.Add(_deviceView);
			layout.Children.Add(_btnSend);

			// Starts hidden and is placed above the list; PrepareList shows either it or the send
			// button, never both.
			_noDeviceLabel = new OnBoardingLabel(Container)
			{
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Text = _languageService.GetText("TransferViewNoDevicesForOnboarding", ""),
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Margin = new Thickness(10, 20, 10, 0),
				IsVisible = false
			};

			layout.Children.Insert(0,_noDeviceLabel);
			return layout;
		}

		private void PrepareList(List<DeviceRecord> result)
		{
			if (result == null || result.Count == 0)
			{
				var lblID = new OnBoardingLabel(Container)
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				lblID.SetBinding(Label.TextProperty, (new Binding("SensorName")));
				lblID.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			}

			// The update is posted to the main thread because it changes bound UI. PrepareList
			// therefore returns before _devices is replaced.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				_devices = result;
				_deviceView.ItemsSource = _devices;
				// A non-empty list shows the send button and hides the label, while a null or
				// empty list does the reverse.
				if (_devices != null && _devices.Count > 0)
				{
					_noDeviceLabel.IsVisible = false;
					_btnSend.IsVisible = true;
				}
				else
				{
					_noDeviceLabel.IsVisible = true;
					_btnSend.IsVisible = false;
				}
				// Lets each row size itself to its content height.
				_deviceView.AutoFitMode = AutoFitMode.Height;
			});

		}

		private void _deviceView_Refreshing(object sender, EventArgs e)
		{
			// Reloads with the same ComponentID filter that the other reload paths use.
			var result = ComponentService.LoadAllDevices().Where(d => d.ComponentID.CompareTo(Container.ReferenceContainer) == 0).ToList();
			PrepareList(result);
		}

		private async void _btnSend_Clicked(object sender, EventArgs e)
		{
			// The sync result's Data is read as the records the server accepted; when there are 3
			// of them, the alert reads "3" followed by the localized sent text.
			var info = await Resolver.Resolve<ISynchService>().SyncDataToTheServer<DeviceRecord>();
			if (info.Data != null && info.Data.Count > 0)
				await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("TransferViewInfo", ""), $"{info.Data.Count} {_languageService.GetText("TransferViewDeviceSent", "")}", _languageService.GetText("TransferViewOK", ""));

			// The removal prompt appears only when notifications arrived since the last send.
			if (_messages.Length > 0)
			{
				// LINQ Except yields the shown devices that are not in the returned data. When
				// Data is null, every shown device ends up in delta, and ToList below materialises
				// it before any deletion.
				var delta = _devices.Except(info.Data ?? Enumerable.Empty<DeviceRecord>());
				_messages.AppendLine(_languageService.GetText("TransferViewRemoveDevices", ""));
				// DisplayAlert returns true for the accept button, so deletion happens only when
				// the user confirms.
				if (await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("TransferViewInfo", ""), _messages.ToString(), _languageService.GetText("TransferViewOK", ""), _languageService.GetText("TransferViewCancel", "")))
				{
					ComponentService.SwitchOnlineMode(false);
					foreach (var item in delta.ToList())
					{
						ComponentService.DeleteEntry(item);
					}
					ComponentService.SwitchOnlineMode(true);
				}
			}
			// The buffer is cleared whether or not the prompt ran, and the list is then reloaded
			// so deletions show up.
			_messages.Clear();

			var result = ComponentService.LoadAllDevices().Where(d => d.ComponentID.CompareTo(Container.ReferenceContainer) == 0).ToList();
			PrepareList(result);
		}

		private void _deviceView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
				// Only records of type MainDevice open the location selection page.
				if ((e.SelectedItem as DeviceRecord).Type == SensorType.MainDevice)
				{
					Navigation.PushAsync(new LocationSelectionPage(Container, e.SelectedItem as DeviceRecord, dummy => false));
				}
				var list = sender as Xamarin.Forms.ListView;
				// Clearing the selection lets the same row be chosen again.
				list.SelectedItem = null;
			}
		}
	}

	public class DeviceCell : ViewCell
	{
		public DeviceCell(ComponentContainer container)
		{
		}
	}

	/// <summary>
	/// Listens to a StateRoutine and shows the activity indicator while the routine is Updating and
	/// the image in the OK and NOK states. Abort leaves both controls unchanged.
	/// </summary>
	public class ViewSwitcher
	{
		private Grid _grid;
		private Tuple<int, int> _gridCoordinate;
		private Image _img;
		private StateRoutine _routine;
		private ActivityIndicator _indi;

		public ViewSwitcher(Grid grid, int row, int column, Image img, StateRoutine routine, ActivityIndicator indi)
		{
			_grid = grid;
			_gridCoordinate = new Tuple<int, int>(row, column);
			_img = img;
			_routine = routine;
			_indi = indi;
			InitMapping();
		}

		private void InitMapping()
		{
			_routine.PropertyChanged += _routine_PropertyChanged;
		}

		/// <summary>
		/// Reacts to any property name. Because the CurrentState setter raises three notifications,
		/// this handler runs three times for each state change.
		/// </summary>
		private void _routine_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (_routine.CurrentState == UpdateState.OK)
				{
					_indi.IsVisible = false;
					_indi.IsEnabled = false;
					_indi.IsRunning = false;
					_img.IsVisible = true;
				}

				else if (_routine.CurrentState == UpdateState.Updating)
				{
					_indi.IsVisible = true;
					_indi.IsEnabled = true;
					_indi.IsRunning = true;
					_img.IsVisible = false;
				}
				else if (_routine.CurrentState == UpdateState.NOK)
				{
					_indi.IsVisible = false;
					_indi.IsEnabled = false;
					_indi.IsRunning = false;
					_img.IsVisible = true;
				}
			});
		}
	}

	public class StateRoutine : INotifyPropertyChanged
	{
		private Task<UpdateState> _routine;
		private UpdateState _state;
		/// <summary>
		/// Maps a property name to one text per state; only the "ShortDescription" key is ever
		/// filled.
		/// </summary>
		private Dictionary<string, Dictionary<UpdateState, string>> _stateStrings;

		private Func<Task<UpdateInfo<int>>> _toDo;
		private Func<Task<bool>> _checkupRoutine;

		public StateRoutine(Func<Task<UpdateInfo<int>>> updateRoutine, Func<Task<bool>> checkUpRoutine)
		{
			_toDo = updateRoutine;
			_checkupRoutine = checkUpRoutine;
			_stateStrings = new Dictionary<string, Dictionary<UpdateState, string>>();
			CurrentState = NorsaLix.BaseKit.Views.OnBoarding.UpdateState.OK;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Title { get; set; }

		public string ShortDescription
		{
			// Throws KeyNotFoundException if ShortDescription has not been set, so it must be
			// assigned before anyone reads it, including listeners of CurrentState changes.
			get { return _stateStrings["ShortDescription"][CurrentState]; }
			set
			{
				// Only the first assignment counts, and later ones are ignored. The value is a
				// format string: "Firmware {0}" becomes "Firmware is updating" for Updating.
				if (!_stateStrings.Keys.Contains("ShortDescription"))
					_stateStrings.Add("ShortDescription", new Dictionary<UpdateState, string>()
					{
						{NorsaLix.BaseKit.Views.OnBoarding.UpdateState.OK, string.Format(value, "is up to date")},
						{NorsaLix.BaseKit.Views.OnBoarding.UpdateState.Updating, string.Format(value, "is updating")},
						{NorsaLix.BaseKit.Views.OnBoarding.UpdateState.NOK, string.Format(value, "is not up to date")},
						{NorsaLix.BaseKit.Views.OnBoarding.UpdateState.Abort, string.Format(value, "abort")},
					});
			}
		}

		public string StateInfo { get; set; }

		public string LongDescription { get; set; }

		/// <summary>
		/// Raises change events even when the value is unchanged, and also for StateInfo and
		/// ShortDescription, which depend on the state.
		/// </summary>
		public UpdateState CurrentState
		{
			get { return _state; }
			set
			{
				_state = value;
				OnPropertyChanged("CurrentState");
				OnPropertyChanged("StateInfo");
				OnPropertyChanged("ShortDescription");
			}
		}

		public async Task Start()
		{
			// StartNew runs _toDo on the thread pool and returns a task that wraps the routine's
			// own task, so the double await unwraps it to the UpdateInfo.
			var data = await await Task.Factory.StartNew<Task<UpdateInfo<int>>>(_toDo);

			// The state is applied on the main thread and may land after Start has completed.
			Device.BeginInvokeOnMainThread(() =>
			{
				StateInfo = data.Message;
				CurrentState = data.State;
			});
		}

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Sets OK when the check returns true and NOK otherwise; because the method is async void,
		/// callers cannot await it.
		/// </summary>
		public async void UpdateState()
		{
			if (await _checkupRoutine())
				CurrentState = NorsaLix.BaseKit.Views.OnBoarding.UpdateState.OK;
			else
				CurrentState = NorsaLix.BaseKit.Views.OnBoarding.UpdateState.NOK;

		}

		public Task<UpdateState> Routine
		{
			get { return _routine; }
			set { _routine = value; }
		}
	}

	/// <summary>
	/// Result of an update routine; Start copies Message into StateInfo and State into
	/// CurrentState.
	/// </summary>
	public class UpdateInfo<T>
	{
		public UpdateState State { get; set; }
		public string Message { get; set; }
		public T Data { get; set; }
	}

	public class IndexToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Even positions in the list's display items give WhiteSmoke and odd ones give White,
			// so index 0 gives WhiteSmoke and index 1 gives White. An item that is not found has
			// index -1, and since -1 % 2 is -1, it gets White.
			return (parameter as SfListView).DataSource.DisplayItems.IndexOf(value) % 2 == 0 ? Color.WhiteSmoke : Color.White;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Always returns White, whatever the input.
			return Color.White;
		}

	}
}
