/*
 * Lets the user take or pick a photo, shrinks it through the platform IImageResizer service and
 * shows it as a preview, then hands the bytes to the _SeletedImage callback when Done is tapped.
 * Both the photo path (SetImageSource) and the AttachedImageBytes setter resize on a background
 * task, store the result in ImageBytes and update the preview on the main thread. DoneItemClicked
 * reads that shared ImageBytes field and then pops the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Q6AndroidXamarinClient.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddImagePage : ContentPage
    {
        /// <summary>
        /// Callback that receives the final image bytes on Done; it is invoked without a null
        /// check, so the caller assigns it before an image can be chosen.
        /// </summary>
        public SeletedImage _SeletedImage;

        /// <summary>
        /// Bytes handed back on Done; null until an image arrives, and written from background
        /// tasks.
        /// </summary>
        byte[] ImageBytes { set; get; }          

        /// <summary>
        /// Write-only entry through which a caller can preload an image; null or empty arrays are
        /// ignored.
        /// </summary>
        public byte[] AttachedImageBytes
        {
            set
            {
                if (value!=null&&value.Length>0)
                {
                    // Resizing runs off the UI thread, and only the preview update is marshalled
                    // back to the main thread.
                    Task.Run(() =>
                    {
                        HUDProvider.ShowLoading();
                        // A null result from the resizer leaves ImageBytes and the preview
                        // untouched and just hides the loading indicator.
                        byte[] resizedBytes = DependencyService.Get<IImageResizer>().ResizeImage(value, 1000, 1000);
                        if (resizedBytes!=null)
                        {
                            this.ImageBytes = value;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // FromStream takes a factory, so each load gets a fresh
                                // MemoryStream over the same resized array.
                                this.attachedImage.Source = ImageSource.FromStream(() => { return new MemoryStream(resizedBytes); });
                                HUDProvider.HideLoading();
                            });
                        }
                        else
                        {
                            HUDProvider.HideLoading();
                        }
                    });
                }
              
            }
        }      

        public AddImagePage()
        {
            InitializeComponent();
            SetNavigationBar();
        }

        void SetNavigationBar()
        {
            NavigationBar navigationbar =new NavigationBar(this,NavigationBar.BarBtnEnum.bbBackRight, NavigationBar.BarAlignEnum.baTop);
            navigationbar.BarColor = Color.FromHex("#2196F3");
            navigationbar.Title = "Add Image";
            navigationbar.TitleColor = Color.White;
            navigationbar.TitleSize = 20;
            // Inserted at index 0 so the bar sits above the layout's XAML children.
            rootLayout.Children.Insert(0, navigationbar);
            navigationbar.BtnBack.Text = "Cancel";
            navigationbar.BtnBack.TextColor = Color.White;
            navigationbar.BtnRight.Text = "Done";
            navigationbar.BtnRight.TextColor = Color.White;
            // Only the Done button gets a handler here.
            navigationbar.BtnRight.Click += DoneItemClicked;
        }

        async void DoneItemClicked(object sender, EventArgs args)
        {
            // With no image chosen, Done just pops the page without invoking the callback.
            if (this.ImageBytes!=null)
            {
                this._SeletedImage(this.ImageBytes);
            }
            await Navigation.PopAsync();
           
        }

        async void CancelItemClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        async void CameraButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Initialize must succeed before the capability flags are read; if it fails, the
                // handler returns without any message.
                if (!await CrossMedia.Current.Initialize())
                {
                    return;
                }

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", "No camera available.", "OK");
                    return;
                }

                // A cancelled capture yields a null file, which SetImageSource ignores.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "Attached",
                        Name = "attachedImage.jpg",
                        DefaultCamera = CameraDevice.Front,
                        AllowCropping = true,
                        SaveToAlbum = true,
                        PhotoSize = PhotoSize.Medium
                          
                    });
              SetImageSource(file);
            }
            catch (Exception ex)
            {
                // Catching here stops exceptions from escaping the async void handler and shows
                // them as an alert instead.
                await DisplayAlert("Error", "There was an error calling the camera: " + ex.Message, "OK");
            }
        }

        async void PhotoButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await CrossMedia.Current.Initialize())
                {
                    return;
                }

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("No PickPhoto", "No Photo Library.", "OK");
                    return;
                }

                // A cancelled pick also returns null and is ignored downstream.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
              SetImageSource(file);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error calling the album: " + ex.Message, "OK");
            }
        }

        void SetImageSource(MediaFile file)
        {
            if (file!=null)
            {
                Task.Run(() =>
                {
                    HUDProvider.ShowLoading();
                    using var stream = file.GetStream();
                    using (var memoryStream = new MemoryStream())
                    {
                        // The whole file is buffered in memory because the resizer takes a byte
                        // array.
                        stream.CopyTo(memoryStream);
                        byte[] byteImage = memoryStream.ToArray();
                        // The resized bytes, bounded to 650 by 1000, replace ImageBytes, so Done
                        // returns this smaller copy.
                        this.ImageBytes = DependencyService.Get<IImageResizer>().ResizeImage(byteImage, 650, 1000);
                        
                    }
                    // The MediaFile is released once its bytes have been copied out.
                    file.Dispose();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                       
                        // The factory reads ImageBytes each time the image source loads the
                        // stream.
                        this.attachedImage.Source = ImageSource.FromStream(() => { return new MemoryStream(this.ImageBytes); });
                        HUDProvider.HideLoading();
                    });
                });
            
            }
        }
       
    }
}
