using System;
using System.Linq;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using EvleVik.Controls;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views {

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CompassPage {
    /// <summary>
    /// There is one image per saved point slot, up to eight.
    /// </summary>
    private readonly CachedImage[] _pointOfInterestImages = new CachedImage[8];
    private CachedImage _meshImage;

    public CompassPage() {
      InitializeComponent();
      CompassBookmarks_Initialize();
      CompassBookmarks_Draw();
    }

    public override VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

    protected override void OnBindingContextChanged() {
      base.OnBindingContextChanged();
      if ( ViewModel == null ) {
        return;
      }

      SetToolsIcon();
      // This handler is added on every binding context change and is never removed.
      ViewModel.PropertyChanged += ( sender, args ) => {
                                     if ( args.PropertyName.Equals( nameof( ViewModel.TechnicianMode ) ) ) {
                                       if ( ViewModel.TechnicianMode ) {
                                         NavigationFAIcon = FontAwesome.FAArrowLeft;
                                       }
                                     }
                                     else if ( args.PropertyName.Equals( nameof( ViewModel.HighAccuracy ) ) ) {
                                       SetToolsIcon();
                                     }
                                     else if ( args.PropertyName.Equals( nameof( ViewModel.Heading ) ) ) {
                                       // Point images are redrawn on each heading change, so their
                                       // rotation follows the phone.
                                       CompassBookmarks_Draw();
                                     }
                                   };
    }

    private void SetToolsIcon() {
      if ( ViewModel == null ||
           !Account.Instance.IsAdministrator ) {
        // Non-administrators get an empty icon, which hides the accuracy indicator.
        ToolsFAIcon = string.Empty;
        return;
      }

      ToolsFAIcon = ViewModel.HighAccuracy
                      ? FontAwesome.FABullseye
                      : FontAwesome.FADotCircleO;
    }

    private void CompassBookmarks_Initialize() {
      for ( var i = 0; i < _pointOfInterestImages.Length; i++ ) {
        _pointOfInterestImages[i] = new CachedImage {
                                                      IsVisible = false,
                                                      HorizontalOptions = LayoutOptions.FillAndExpand,
                                                      VerticalOptions = LayoutOptions.FillAndExpand,
                                                      Source = "resource://EvleVik.Resources.Images.Compass.compass_bookmark.png"
                                                    };
        AutomationProperties.SetIsInAccessibleTree( _pointOfInterestImages[i], false );
        // These images go into row 2, the star row, after the compass and arrow declared in XAML,
        // so they are stacked on top of the dial.
        MainGrid.Children.Add( _pointOfInterestImages[i], 0, 2 );
      }

      _meshImage = new CachedImage {
                                     IsVisible = false,
                                     HorizontalOptions = LayoutOptions.FillAndExpand,
                                     VerticalOptions = LayoutOptions.FillAndExpand,
                                     Source = "resource://EvleVik.Resources.Images.Compass.compass_mesh.png"
                                   };
      AutomationProperties.SetIsInAccessibleTree( _meshImage, false );
      MainGrid.Children.Add( _meshImage, 0, 2 );
    }

    private void CompassBookmarks_Draw() {
      if ( ViewModel == null ) {
        return;
      }

      try {
        foreach ( var image in _pointOfInterestImages ) {
          CompassBookmarks_DrawImage( image );
        }

        // The mesh is shown only while the device has at least one point.
        _meshImage.IsVisible = ViewModel.DeviceDto != null &&
                               ViewModel.DeviceDto.Pois.Any();
      }
      catch ( Exception exception ) {
        Crashes.TrackError( exception );
      }
    }

    private void CompassBookmarks_DrawImage( CachedImage image ) {
      try {
        // Each image is hidden first, so a point removed since the last draw does not stay on
        // screen.
        image.IsVisible = false;

        // The slot index picks the matching entry in Pois, so only the first eight points are ever
        // drawn.
        var i = Array.IndexOf( _pointOfInterestImages, image );
        // Pois[i] is read only when the list has more than i entries; a null DeviceDto makes the
        // lifted comparison false, so the slot stays hidden. A point without an azimuth is also
        // left hidden.
        if ( ViewModel.DeviceDto?.Pois.Count > i &&
             ViewModel.DeviceDto.Pois[i].Azimuth.HasValue ) {
          // The azimuth is offset by the view model's ImageRotation so that points turn with the
          // dial. For example, an azimuth of 90 with a rotation of -30 is drawn at 60.
          image.Rotation = (double)ViewModel.DeviceDto.Pois[i].Azimuth.Value + ViewModel.ImageRotation;
          image.IsVisible = true;
        }
      }
      catch ( Exception exception ) {
        Crashes.TrackError( exception );
      }
    }

    protected override void OnAppearing() {
      if ( DesignMode.IsDesignModeEnabled ) {
        base.OnAppearing();
        return;
      }

      base.OnAppearing();
      try {
        ViewModel.StartCommand.Execute();
      }
      catch ( Exception exception ) {
        Crashes.TrackError( exception );
      }
    }

    protected override void OnDisappearing() {
      if ( DesignMode.IsDesignModeEnabled ) {
        base.OnDisappearing();
        return;
      }

      try {
        // The stop command runs before the base call, mirroring the start in OnAppearing.
        ViewModel.StopCommand.Execute();
      }
      catch ( Exception exception ) {
        Crashes.TrackError( exception );
      }

      base.OnDisappearing();
    }


  }
}
