/*
 * Drives the player's main window: it opens a recording through VelmeRaFileReader or a content
 * file through TBCFileReader, applies the member, viewing-period and password rules, and plays the
 * content block by block through bindable properties. Each block loads a background image or a
 * temporary video, an optional TBCOperator, an audio track and a TBCDrawer. The 10 ms
 * handdrawTimer then replays the drawing into three DrawableBitmap layers up to the audio
 * position. The constructor fixes the audio backend, tbp_MFPlayer from Windows 8 on or MediaPlayer
 * before it, and every audio access branches on win8Later. Media-opened handlers start playback,
 * and media-ended handlers pause, show answer areas, loop or advance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

using VelmeRa;
using VelmeRa.Contents;
using VelmeRa.Contents.Decode;
using VelmeRa.Data;
using VelmeRa.Object;
using VelmeRa.Decode;
using VelmeRaCodec.VelmeRa.Contents.Data;

using VelmeRaPlayer.Model;

namespace VelmeRaPlayer.ViewModel
{
    /// <summary>
    /// VelmeRaPlayerのメインウインドウのバインディングクラス
    /// </summary>
    internal class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Suffix of the form "＜start ～ end＞" that SpecificTypeCheck builds from the file's
        /// viewable period and appends to MainTitle. Each check first resets it to empty, so a file
        /// without a period gets no suffix.
        /// </summary>
        private string period = string.Empty;

        #region プロパティ

        /// <summary>
        /// Reads and writes the static App.Supervisor rather than a field, so the mode is shared
        /// with any other reader of App.Supervisor and survives file changes. While it is true,
        /// SpecificTypeCheck skips the member-only, viewing-period and password checks.
        /// </summary>
        public bool IsSupervisor
        {
            get => App.Supervisor;
            set => App.Supervisor = value;
        }

        /// <summary>
        /// Holds the "title" resource after construction and after a file fails its checks, and the
        /// file name plus the period suffix while a file is open. TryFindResource gives null when
        /// the resource is missing, and the title is then null.
        /// </summary>
        private string _maintitle;   // タイトルバーの文字列
        /// <summary>
        /// タイトルバーの文字列を取得・設定する
        /// </summary>
        public string MainTitle
        {
            get { return _maintitle; }
            set
            {
                _maintitle = value;
                RaisePropertyChanged("MainTitle");
            }
        }

        /// <summary>
        /// WindowFittingBackImage sets WidthAndHeight and then Manual, so the window sizes itself
        /// to its content once and then goes back to user-controlled sizing.
        /// </summary>
        private SizeToContent _playersizetype;  // ウインドウサイズ調整モード
        /// <summary>
        /// ウインドウサイズ調整モードを取得・設定する
        /// </summary>
        public SizeToContent PlayerSizeType
        {
            get { return _playersizetype; }
            set
            {
                _playersizetype = value;
                RaisePropertyChanged("PlayerSizeType");
            }
        }

        /// <summary>
        /// On entering full screen, FullScreen saves this in keepplayerState and sets Maximized. On
        /// leaving, it restores the saved value.
        /// </summary>
        private WindowState _playerstate;       // プレーヤー画面の表示状態
        /// <summary>
        /// プレーヤー画面の表示状態を取得・設定する
        /// </summary>
        public WindowState PlayerState
        {
            get { return _playerstate; }
            set
            {
                _playerstate = value;
                RaisePropertyChanged("PlayerState");
            }
        }

        /// <summary>
        /// WindowStyle.None marks full-screen mode. FullScreen toggles on it, and the Escape key,
        /// the control-bar hover handlers, the swipe gesture and the double-click handling all test
        /// for it.
        /// </summary>
        private WindowStyle _playerstyle = WindowStyle.SingleBorderWindow;
        public WindowStyle PlayerStyle
        {
            get { return _playerstyle; }
            set
            {
                _playerstyle = value;
                RaisePropertyChanged("PlayerStyle");
            }
        }

        /// <summary>
        /// True only while in full screen: FullScreen sets it on entering and clears it on leaving.
        /// </summary>
        private bool _playerfront;       // 常に前に表示
        /// <summary>
        /// 常に前に表示の状態を取得・設定する
        /// </summary>
        public bool PlayerFront
        {
            get { return _playerfront; }
            set
            {
                _playerfront = value;
                RaisePropertyChanged("PlayerFront");
            }
        }
        // Grid.Rowspan

        private int _imagerowspan = 1;
        /// <summary>
        /// Starts at 1. FullScreen sets 2 while the bars are hidden and puts 1 back on leaving.
        /// </summary>
        public int ImageRowSpan
        {
            get { return _imagerowspan; }
            set
            {
                _imagerowspan = value;
                RaisePropertyChanged("ImageRowSpan");
            }
        }

        /// <summary>
        /// Assigned from outside. SetOperation, the media-ended handlers,
        /// BackgroundMedia_MediaOpened and handdrawTimer_Tick hand it to TBCOperator, so content
        /// control data can act on the background's scroll position.
        /// </summary>
        private ScrollViewer _backScroller;
        public ScrollViewer BackScroller
        {
            get { return _backScroller; }
            set
            {
                _backScroller = value;
                RaisePropertyChanged("BackScroller");
            }
        }

        /// <summary>
        /// Derived from DisplaySize; the DisplaySize setter raises this change on every assignment,
        /// including empty ones.
        /// </summary>
        public bool ValidSize => !DisplaySize.IsEmpty;

        /// <summary>
        /// Display size that a content block asks for when it differs from its background image's
        /// pixel size. SetBackImage sets Size.Empty for recordings, video backgrounds and matching
        /// sizes, and Cleanup resets it.
        /// </summary>
        private Size _displaySize;
        /// <summary>
        /// 表示サイズ
        /// </summary>
        public Size DisplaySize
        {
            get { return _displaySize; }
            set
            {
                _displaySize = value;
                // ValidSize is raised on every set, but DisplaySize itself only for a non-empty
                // value. Bindings to DisplaySize are therefore never handed Size.Empty, whose
                // width and height are negative infinity; ValidSize is what tells them the size
                // went away.
                RaisePropertyChanged("ValidSize");
                if (!value.IsEmpty)
                {
                    RaisePropertyChanged("DisplaySize");
                }
            }
        }

        /// <summary>
        /// Background shown behind the drawing layers. It holds the resource placeholder at start,
        /// then the block's decoded image, an empty bitmap of the display size for video blocks, or
        /// null.
        /// </summary>
        private BitmapSource _backimage;
        /// <summary>
        /// 背景画像を取得・設定する
        /// </summary>
        public BitmapSource BackImage
        {
            get { return _backimage; }
            set
            {
                _backimage = value;
                RaisePropertyChanged("BackImage");
                // Only a non-null image updates BackSize, so assigning null keeps the previous
                // BackSize. SetBackImage clears BackSize itself at the one place where it assigns
                // null.
                if (value != null)
                {
                    BackSize = new Drawing.Size(value.PixelWidth, value.PixelHeight);
                }
            }
        }

        /// <summary>
        /// Pixel size that SetHandDraw uses to create the three drawing layers and each TBCDrawer,
        /// and that SetBackImage compares with the block's display size. An empty size means no
        /// layers are created for the block.
        /// </summary>
        private Drawing.Size _backSize;
        public Drawing.Size BackSize
        {
            get { return _backSize; }
            set
            {
                _backSize = value;
                RaisePropertyChanged("BackSize");
            }
        }

        /// <summary>
        /// MediaElement built once in the constructor with manual state control. SetBackImage
        /// points it at a temporary video file for content blocks with a video background, and
        /// volume, mute and speed changes are copied to it along with the audio player.
        /// </summary>
        private MediaElement _backgroundMedia;
        public MediaElement BackgroundMedia
        {
            get { return _backgroundMedia; }
            set
            {
                _backgroundMedia = value;
                RaisePropertyChanged("BackgroundMedia");
            }
        }

        /// <summary>
        /// Bitmap of the main drawing layer tbp_ActRTBmp, set by DrawSetup and cleared by
        /// DrawCleanup. BackgroundMedia_MediaOpened reads null as "no layers yet" and then creates
        /// the layers at the video's size.
        /// </summary>
        private BitmapSource _drawimage;
        /// <summary>
        /// 描画画像を取得・設定する
        /// </summary>
        public BitmapSource DrawImage
        {
            get { return _drawimage; }
            set
            {
                _drawimage = value;
                RaisePropertyChanged("DrawImage");
            }
        }

        /// <summary>
        /// Bitmap of the auxiliary-line layer tbp_AuxRTBmp; DrawSetup and DrawCleanup keep it in
        /// step with DrawImage.
        /// </summary>
        private BitmapSource _auximage;
        /// <summary>
        /// 補助描画画像を取得・設定する
        /// </summary>
        public BitmapSource AuxImage
        {
            get { return _auximage; }
            set
            {
                _auximage = value;
                RaisePropertyChanged("AuxImage");
            }
        }

        /// <summary>
        /// Bitmap of the pen-line layer tbp_PenRTBmp; DrawSetup and DrawCleanup keep it in step
        /// with DrawImage.
        /// </summary>
        private BitmapSource _penimage;
        /// <summary>
        /// ペン描画画像を取得・設定する
        /// </summary>
        public BitmapSource PenImage
        {
            get { return _penimage; }
            set
            {
                _penimage = value;
                RaisePropertyChanged("PenImage");
            }
        }

        /// <summary>
        /// Made Visible only when a recording with IsReferURL runs past its last block, and hidden
        /// on the next block change or in Cleanup. ReferURL_IsVisibleChanged builds or empties the
        /// link grid when the visibility changes.
        /// </summary>
        private Visibility _urlvisible = Visibility.Hidden;
        public Visibility URLVisible
        {
            get { return _urlvisible; }
            set
            {
                _urlvisible = value;
                RaisePropertyChanged("URLVisible");
            }
        }

        /// <summary>
        /// Answer areas of a test block. The media-ended handlers fill it when a Test block
        /// finishes, and VelmeRaPlayChange and Cleanup clear it. While it holds items,
        /// PlayerGrid_MouseEvent ignores clicks so that they reach the answer areas.
        /// </summary>
        public ObservableCollection<AnswersRect> AnswerCollection { get; set; }

        /// <summary>
        /// Link caption and address for content blocks flagged as Link. They are taken from
        /// GetLinkData when the block's audio opens and cleared at every block start and change.
        /// </summary>
        private string _linkName;
        public string LinkName
        {
            get { return _linkName; }
            set
            {
                _linkName = value;
                RaisePropertyChanged("LinkName");
            }
        }

        private string _linkAddress;
        public string LinkAddress
        {
            get { return _linkAddress; }
            set
            {
                _linkAddress = value;
                RaisePropertyChanged("LinkAddress");
            }
        }

        /// <summary>
        /// Popup open state, driven only by the ResultText setter.
        /// </summary>
        private bool _resultpopup;
        public bool ResultPopup
        {
            get { return _resultpopup; }
            set
            {
                _resultpopup = value;
                RaisePropertyChanged("ResultPopup");
            }
        }

        /// <summary>
        /// Short result message. A non-empty value opens the popup for 2.5 seconds, after which
        /// PopupTimer_Tick sets the message back to empty.
        /// </summary>
        private string _resulttext = string.Empty;
        public string ResultText
        {
            get { return _resulttext; }
            set
            {
                _resulttext = value;
                // Any new value cancels the pending auto-close, so a second message gets its full
                // 2.5 seconds.
                if (popupTimer.IsEnabled)
                {
                    popupTimer.Stop();
                }
                if (string.IsNullOrEmpty(value))
                {
                    ResultPopup = false;
                    // IsOpenの反応遅延を考慮して遅延を入れる
                    // 表示状態を更新してから文字列を削除する
                    Task.Delay(100).ContinueWith(e =>
                       {
                           RaisePropertyChanged("ResultText");
                       });
                }
                else
                {
                    // For a non-empty message the text change is raised before the popup opens, so
                    // the popup opens with the new text, and the timer starts last.
                    RaisePropertyChanged("ResultText");
                    ResultPopup = true;
                    popupTimer.Start();
                }
            }
        }
        private Visibility _menuvisible;
        public Visibility MenuVisible
        {
            get { return _menuvisible; }
            set
            {
                _menuvisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }

        /// <summary>
        /// False only in full screen; FullScreen sets it and clears it.
        /// </summary>
        private bool _menubarenabled = true;
        public bool MenuBarEnabled
        {
            get { return _menubarenabled; }
            set
            {
                _menubarenabled = value;
                RaisePropertyChanged("MenuBarEnabled");
            }
        }

        /// <summary>
        /// MenuBarChecked, ControlChecked and StatusBarChecked hold the user's choices, and
        /// BarIsChecked turns each into the matching Visible or Collapsed value.
        /// </summary>
        private bool _menubarchecked = true;
        public bool MenuBarChecked
        {
            get { return _menubarchecked; }
            set
            {
                _menubarchecked = value;
                RaisePropertyChanged("MenuBarChecked");
            }
        }

        private bool _controlchecked = true;
        public bool ControlChecked
        {
            get { return _controlchecked; }
            set
            {
                _controlchecked = value;
                RaisePropertyChanged("ControlChecked");
            }
        }

        private bool _statusbarchecked = true;
        public bool StatusBarChecked
        {
            get { return _statusbarchecked; }
            set
            {
                _statusbarchecked = value;
                RaisePropertyChanged("StatusBarChecked");
            }
        }

        /// <summary>
        /// Collapsed by default. PreviewKeyDown makes it Visible when supervisor mode is switched
        /// on and collapses it when the mode is switched off.
        /// </summary>
        private Visibility _extractionvisible = Visibility.Collapsed;
        public Visibility ExtractionVisible
        {
            get { return _extractionvisible; }
            set
            {
                _extractionvisible = value;
                RaisePropertyChanged("ExtractionVisible");
            }
        }

        /// <summary>
        /// ScribbleMode reads this to enter or leave scribbling. While it is true, the Delete key
        /// clears the strokes and PlayerGrid_MouseEvent ignores mouse gestures.
        /// </summary>
        private bool _scribblechecked;
        public bool ScribbleChecked
        {
            get { return _scribblechecked; }
            set
            {
                _scribblechecked = value;
                RaisePropertyChanged("ScribbleChecked");
            }
        }

        /// <summary>
        /// StartUp sets it false in media mode, where the startup update check is also skipped.
        /// </summary>
        private bool _updateenabled = true;
        public bool UpdateEnabled
        {
            get { return _updateenabled; }
            set
            {
                _updateenabled = value;
                RaisePropertyChanged("UpdateEnabled");
            }
        }

        /// <summary>
        /// In a window, BarIsChecked sets Visible or Collapsed. In full screen, FullScreen sets
        /// Hidden and the control hover handlers switch between Visible and Hidden.
        /// </summary>
        private Visibility _controlvisible;
        /// <summary>
        /// コントロールバーの表示状態を取得・設定する
        /// </summary>
        public Visibility ControlVisible
        {
            get { return _controlvisible; }
            set
            {
                _controlvisible = value;
                RaisePropertyChanged("ControlVisible");
            }
        }

        /// <summary>
        /// An empty backing string makes the getter show "--:--:--". VelmeRaPlayChange stores empty
        /// when playback runs past the last block.
        /// </summary>
        private string _currenttime = string.Empty;
        /// <summary>
        /// 現在位置の時間表示を取得・設定する
        /// </summary>
        public string CurrentTime
        {
            get
            {
                // DurationTime and BlockCounter use the same rule: an empty stored string stands
                // for "no media" and is shown as a placeholder.
                if (string.IsNullOrEmpty(_currenttime))
                {
                    return "--:--:--";
                }
                return _currenttime;
            }
            set
            {
                _currenttime = value;
                RaisePropertyChanged("CurrentTime");
            }
        }

        private string _durationtime = string.Empty;
        /// <summary>
        /// 継続長の時間表示を取得・設定する
        /// </summary>
        public string DurationTime
        {
            get
            {
                if (string.IsNullOrEmpty(_durationtime))
                {
                    return "--:--:--";
                }
                return _durationtime;
            }
            set
            {
                _durationtime = value;
                RaisePropertyChanged("DurationTime");
            }
        }

        /// <summary>
        /// Holds text such as "[03/12]", which VelmeRaPlayBegin and VelmeRaPlayChange build from
        /// the 0-based block number plus one and the block count.
        /// </summary>
        private string _blockcounter = string.Empty;
        /// <summary>
        /// ブロックカウンターの表示を取得・設定する
        /// </summary>
        public string BlockCounter
        {
            get
            {
                if (string.IsNullOrEmpty(_blockcounter))
                {
                    return "[--/--]";
                }
                return _blockcounter;
            }
            set
            {
                _blockcounter = value;
                RaisePropertyChanged("BlockCounter");
            }
        }

        /// <summary>
        /// Slider maximum in milliseconds. It holds the opened audio's duration, or 10000 as the
        /// idle value set at construction and when playback runs past the last block.
        /// </summary>
        private double _seekmaximum = 10000d;
        /// <summary>
        /// シークバーの最大値(継続時間MAX)を取得・設定する
        /// </summary>
        public double SeekMaximum
        {
            get { return _seekmaximum; }
            set
            {
                _seekmaximum = value;
                RaisePropertyChanged("SeekMaximum");
            }
        }

        /// <summary>
        /// Slider position in milliseconds. audiotickTimer_Tick writes it during playback, and the
        /// slider writes it while the user drags.
        /// </summary>
        private double _seekvalue;
        /// <summary>
        /// シークバーの現在位置を取得・設定する
        /// </summary>
        public double SeekValue
        {
            get { return _seekvalue; }
            set
            {
                _seekvalue = value;
                // A new value moves the media only during a drag (tbp_Seek) with audio loaded. The
                // 250 ms tick writes here with tbp_Seek false, so routine updates only move the
                // slider.
                if (((win8Later) ? (tbp_MFPlayer.HasAudio) : (tbp_Audio.Source != null)) && tbp_Seek)
                {
                    // The double is cut to whole milliseconds: 61500.7 becomes 1 minute 1.5
                    // seconds, which is shown below as "00:01:01".
                    TimeSpan mstime = new TimeSpan(0, 0, 0, 0, (int)value);
                    // 音声ファイルの再生位置を変更する，ドラッグ中
                    if (win8Later)
                    {
                        tbp_MFPlayer.Position = mstime;
                    }
                    else
                    {
                        tbp_Audio.Position = mstime;
                    }
                    if (tbcOperator == null && BackgroundMedia.HasVideo)
                    {
                        // マウスポインタのコントロールはTBCOperatorに実装してあるので
                        // 画像動画や音声のみ時間制御を行う
                        BackgroundMedia.Position = mstime;
                    }
                    CurrentTime = mstime.ToString("hh\\:mm\\:ss");
                }
                RaisePropertyChanged("SeekValue");
            }
        }

        /// <summary>
        /// Thumbnail shown above the seek slider. SeekSlider_ToolPopup picks it from seekviewList,
        /// and SeekViewClear and Cleanup clear it.
        /// </summary>
        private BitmapSource _seekview;
        public BitmapSource SeekView
        {
            get { return _seekview; }
            set
            {
                _seekview = value;
                RaisePropertyChanged("SeekView");
            }
        }

        private AutoToolTipPlacement _seekautotooltip;
        public AutoToolTipPlacement SeekAutoToolTip
        {
            get { return _seekautotooltip; }
            set
            {
                _seekautotooltip = value;
                RaisePropertyChanged("SeekAutoToolTip");
            }
        }

        /// <summary>
        /// 再生位置変更ドラッグのチェック
        /// </summary>
        private bool tbp_Seek;

        /// <summary>
        /// Shows the action the button will perform: the play icon while paused, stopped or idle,
        /// and the pause icon while playing. PlayPause and Stop swap it.
        /// </summary>
        private BitmapSource _playpauseimage;
        /// <summary>
        /// 再生/一時停止ボタンのイメージを取得・設定する
        /// </summary>
        public BitmapSource PlayPauseImage
        {
            get { return _playpauseimage; }
            set
            {
                _playpauseimage = value;
                RaisePropertyChanged("PlayPauseImage");
            }
        }

        /// <summary>
        /// SpecificTypeCheck makes it Visible only for files that carry chapters.
        /// </summary>
        private Visibility _chaptervisible = Visibility.Collapsed;
        /// <summary>
        /// チャプター選択の表示状態を取得・設定する
        /// </summary>
        public Visibility ChapterVisible
        {
            get { return _chaptervisible; }
            set
            {
                _chaptervisible = value;
                RaisePropertyChanged("ChapterVisible");
            }
        }

        /// <summary>
        /// For content files, SpecificTypeCheck puts a "-Chapter-" placeholder at index 0 ahead of
        /// the file's chapters, so chapter k of the file sits at index k.
        /// </summary>
        private ChapterData[] _chapterlist;
        /// <summary>
        /// チャプター先頭ブロック番号・チャプター名を取得・設定する
        /// </summary>
        public ChapterData[] ChapterList
        {
            get { return _chapterlist; }
            set
            {
                _chapterlist = value;
                RaisePropertyChanged("ChapterList");
            }
        }

        /// <summary>
        /// Combo-box index into ChapterList. Index 0 is the placeholder and never causes a jump.
        /// </summary>
        private int _chapterindex;
        /// <summary>
        /// カレントチャプターのインデックス値（コンボボックス用）を取得・設定する
        /// </summary>
        public int ChapterIndex
        {
            get { return _chapterindex; }
            set
            {
                _chapterindex = value;
                // A positive index jumps to the block given by the chapter's Number modulo 100, so
                // a Number of 205 selects block 5. SpecificTypeCheck sets 0 on every open, which
                // only updates the combo box.
                if (value > 0 && ChapterList != null)
                {
                    VelmeRaPlayChange(ChapterList[value].Number % 100);
                }
                RaisePropertyChanged("ChapterIndex");
            }
        }

        /// <summary>
        /// Playback rate applied to both the audio player and the background video.
        /// </summary>
        private double _playspeed = 1d;
        /// <summary>
        /// 再生速度を取得・設定する
        /// </summary>
        public double PlaySpeed
        {
            get { return _playspeed; }
            set
            {
                // The value is truncated to one decimal place before use: 1.37 becomes 1.3, and
                // 0.99 becomes 0.9.
                double speed = _playspeed = Math.Truncate(value * 10) / 10;
                // While the speed slider is being dragged (tbp_RateSeek), the value is only
                // stored. SpeedSlider_DragCompleted applies it on release, and PlayStart applies
                // it to every newly opened block.
                if (!tbp_RateSeek)
                {
                    if (win8Later)
                    {
                        if (tbp_MFPlayer.HasAudio && tbp_MFPlayer.SpeedRate != speed)
                        {
                            SetSpeedRate(speed);
                        }
                    }
                    else
                    {
                        if (tbp_Audio.Source != null && tbp_Audio.SpeedRatio != speed)
                        {
                            SetSpeedRate(speed);
                        }
                    }
                }
                RaisePropertyChanged("PlaySpeed");
            }
        }

        /// <summary>
        /// Loop flag read when a block ends. With it set, running past the last block returns to
        /// block 0 instead of stopping.
        /// </summary>
        private bool _looponoff;
        /// <summary>
        /// ループON/OFFを取得・設定する
        /// </summary>
        public bool LoopONOFF
        {
            get { return _looponoff; }
            set
            {
                _looponoff = value;
                // The System.Drawing resource image is written to memory as PNG and decoded into a
                // WPF bitmap; every button icon in this class is built this way.
                using (MemoryStream ms = new MemoryStream())
                {
                    if (LoopONOFF)
                    {
                        VelmeRaPlayer.Properties.Resources.tbp_repeat_on.Save(ms, Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        VelmeRaPlayer.Properties.Resources.tbp_repeat_off.Save(ms, Drawing.Imaging.ImageFormat.Png);
                    }
                    LoopImage = new WriteableBitmap(BitmapFrame.Create(ms));
                }
                RaisePropertyChanged("LoopONOFF");
            }
        }

        private BitmapSource _loopimage;
        /// <summary>
        /// ループボタンのイメージを取得・設定する
        /// </summary>
        public BitmapSource LoopImage
        {
            get { return _loopimage; }
            set
            {
                _loopimage = value;
                RaisePropertyChanged("LoopImage");
            }
        }

        /// <summary>
        /// Mute flag. When no audio is loaded only the icon changes, and SetPlaySound applies the
        /// stored flag to the next block's media.
        /// </summary>
        private bool _muteonoff;
        /// <summary>
        /// ミュートON/OFFを取得・設定する
        /// </summary>
        public bool MuteONOFF
        {
            get { return _muteonoff; }
            set
            {
                _muteonoff = value;
                using (MemoryStream ms = new MemoryStream())
                {
                    if (value)
                    {
                        VelmeRaPlayer.Properties.Resources.tbp_mute.Save(ms, Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        VelmeRaPlayer.Properties.Resources.tbp_volume.Save(ms, Drawing.Imaging.ImageFormat.Png);
                    }
                    MuteImage = new WriteableBitmap(BitmapFrame.Create(ms));
                }
                // The flag is applied to the background video as well, so mute covers both tracks
                // of a block.
                if (win8Later)
                {
                    if (tbp_MFPlayer.HasAudio)
                    {
                        tbp_MFPlayer.IsMute = value;
                        BackgroundMedia.IsMuted = value;
                    }
                }
                else
                {
                    if (tbp_Audio.Source != null)
                    {
                        tbp_Audio.IsMuted = value;
                        BackgroundMedia.IsMuted = value;
                    }
                }
                RaisePropertyChanged("MuteONOFF");
            }
        }

        private BitmapSource _muteimage;
        /// <summary>
        /// ミュートボタンのイメージを取得・設定する
        /// </summary>
        public BitmapSource MuteImage
        {
            get { return _muteimage; }
            set
            {
                _muteimage = value;
                RaisePropertyChanged("MuteImage");
            }
        }

        /// <summary>
        /// Volume on a 0 to 100 scale, while the players take 0 to 1, so 75 becomes 0.75. StartUp
        /// loads it from the settings and ShutDown saves it back.
        /// </summary>
        private double _playvolume = 100d;
        /// <summary>
        /// 音量を取得・設定する
        /// </summary>
        public double PlayVolume
        {
            get { return _playvolume; }
            set
            {
                _playvolume = value;
                if (win8Later)
                {
                    if (tbp_MFPlayer.HasAudio)
                    {
                        double volume = value / 100d;
                        tbp_MFPlayer.Volume = volume;
                        BackgroundMedia.Volume = volume;
                    }
                }
                else
                {
                    if (tbp_Audio.Source != null)
                    {
                        double volume = value / 100d;
                        tbp_Audio.Volume = volume;
                        BackgroundMedia.Volume = volume;
                    }
                }
                RaisePropertyChanged("PlayVolume");
            }
        }

        #region "ステータスバー"

        private Visibility _statusvisible;
        public Visibility StatusVisible
        {
            get { return _statusvisible; }
            set { _statusvisible = value; RaisePropertyChanged("StatusVisible"); }
        }

        /// <summary>
        /// Temporary status text. A non-empty value starts the 5-second tmpstateTimer, whose tick
        /// empties both this and SpecialState.
        /// </summary>
        private string _progressstate = "";
        public string ProgressState
        {
            get => _progressstate;
            set
            {
                _progressstate = value;
                RaisePropertyChanged("ProgressState");
                // ProgressState and SpecialState share one timer. A new message of either kind
                // restarts the countdown, and when the timer fires it clears both. The Tag is set,
                // but the tick does not read it.
                if (tmpstateTimer.IsEnabled)
                {
                    tmpstateTimer.Stop();
                }
                if (!string.IsNullOrEmpty(value))
                {
                    tmpstateTimer.Tag = "PROGRESS";
                    tmpstateTimer.Start();
                }
            }
        }

        /// <summary>
        /// Second temporary status text with the same 5-second timer behaviour as ProgressState. It
        /// carries the supervisor, capture, scribble, save-path and password notices.
        /// </summary>
        private string _specialstate = "";
        public string SpecialState
        {
            get => _specialstate;
            set
            {
                _specialstate = value;
                RaisePropertyChanged("SpecialState");
                if (tmpstateTimer.IsEnabled)
                {
                    tmpstateTimer.Stop();
                }
                if (!string.IsNullOrEmpty(value))
                {
                    tmpstateTimer.Tag = "SPECIAL";
                    tmpstateTimer.Start();
                }
            }
        }

        /// <summary>
        /// Elapsed connection time, kept as a TimeSpan. TimeSpan.Zero is shown as "--:--:--".
        /// </summary>
        private TimeSpan _connecttime = TimeSpan.Zero;
        /// <summary>
        /// 接続経過時間を取得・設定する
        /// </summary>
        public string ConnectTime
        {
            get
            {
                if (_connecttime != TimeSpan.Zero)
                {
                    return _connecttime.ToString("hh\\:mm\\:ss");
                }
                return "--:--:--";
            }
            set
            {
                // TimeSpan.Parse throws FormatException for text it cannot read, and the previous
                // value then stays in place.
                _connecttime = TimeSpan.Parse(value);
                RaisePropertyChanged("ConnectTime");
            }
        }

        /// <summary>
        /// Sum of all block durations as "hh:mm:ss", or the "misdtime" resource text when a
        /// recording's durations never became available.
        /// </summary>
        private string _totaltime = "";
        /// <summary>
        /// 再生総時間を取得・設定する
        /// </summary>
        public string TotalTime
        {
            get => _totaltime;
            set
            {
                _totaltime = value;
                RaisePropertyChanged("TotalTime");
            }
        }

        #endregion // "ステータスバー"

        #region "落書き"

        /// <summary>
        /// Hidden until ScribbleMode turns scribbling on, and hidden again when it turns scribbling
        /// off.
        /// </summary>
        private Visibility _graffitivisible = Visibility.Hidden;
        public Visibility GraffitiVisible
        {
            get { return _graffitivisible; }
            set
            {
                _graffitivisible = value;
                RaisePropertyChanged("GraffitiVisible");
            }
        }

        /// <summary>
        /// Ink while the pen is selected, EraseByPoint for the eraser, and None after scribbling is
        /// switched off.
        /// </summary>
        private InkCanvasEditingMode _graffitiedit;
        public InkCanvasEditingMode GraffitiEdit
        {
            get { return _graffitiedit; }
            set
            {
                _graffitiedit = value;
                RaisePropertyChanged("GraffitiEdit");
            }
        }

        private Cursor _graffiticursor = Cursors.Arrow;
        public Cursor GraffitiCursor
        {
            get { return _graffiticursor; }
            set
            {
                _graffiticursor = value;
                RaisePropertyChanged("GraffitiCursor");
            }
        }

        /// <summary>
        /// One DrawingAttributes object is shared by the size and colour options. The size setters
        /// change it and assign it back to raise the change, while the colour setters change its
        /// Color in place without raising GraffitiDrawing. ScribbleMode replaces it with a fresh
        /// object when scribbling ends.
        /// </summary>
        private DrawingAttributes _graffitidrawing = new DrawingAttributes();
        public DrawingAttributes GraffitiDrawing
        {
            get { return _graffitidrawing; }
            set
            {
                _graffitidrawing = value;
                RaisePropertyChanged("GraffitiDrawing");
            }
        }

        /// <summary>
        /// Strokes drawn on the scribble canvas. They are cleared by the Delete key, by a mouse
        /// event in eraser mode and on leaving scribble mode, and rendered into "view" captures.
        /// </summary>
        private StrokeCollection _graffitistrokes = new StrokeCollection();
        public StrokeCollection GraffitiStrokes
        {
            get { return _graffitistrokes; }
            set
            {
                _graffitistrokes = value;
                RaisePropertyChanged("GraffitiStrokes");
            }
        }

        /// <summary>
        /// Setting true selects ink editing with the pen cursor. Setting false changes nothing
        /// here, so only the option being set to true decides the mode.
        /// </summary>
        private bool _penchecked = true;
        public bool PenChecked
        {
            get { return _penchecked; }
            set
            {
                _penchecked = value;
                if (value)
                {
                    GraffitiEdit = InkCanvasEditingMode.Ink;
                    GraffitiCursor = graffitiPen;
                }
                RaisePropertyChanged("PenChecked");
            }
        }

        /// <summary>
        /// Setting true selects point erasing with the eraser cursor; setting false leaves the mode
        /// alone.
        /// </summary>
        private bool _eraserchecked;
        public bool EraserChecked
        {
            get { return _eraserchecked; }
            set
            {
                _eraserchecked = value;
                if (value)
                {
                    GraffitiEdit = InkCanvasEditingMode.EraseByPoint;
                    GraffitiCursor = graffitiEraser;
                }
                RaisePropertyChanged("EraserChecked");
            }
        }

        /// <summary>
        /// Small, medium and large set the pen's width and height to 2, 6 and 10.
        /// </summary>
        private bool _smallchecked = true;
        public bool SmallChecked
        {
            get { return _smallchecked; }
            set
            {
                _smallchecked = value;
                if (value)
                {
                    DrawingAttributes attributes = GraffitiDrawing;
                    attributes.Width = 2d;
                    attributes.Height = 2d;
                    GraffitiDrawing = attributes;
                }
                RaisePropertyChanged("SmallChecked");
            }
        }

        private bool _mediumchecked;
        public bool MediumChecked
        {
            get { return _mediumchecked; }
            set
            {
                _mediumchecked = value;
                if (value)
                {
                    DrawingAttributes attributes = GraffitiDrawing;
                    attributes.Width = 6d;
                    attributes.Height = 6d;
                    GraffitiDrawing = attributes;
                }
                RaisePropertyChanged("MediumChecked");
            }
        }

        private bool _largechecked;
        public bool LargeChecked
        {
            get { return _largechecked; }
            set
            {
                _largechecked = value;
                if (value)
                {
                    DrawingAttributes attributes = GraffitiDrawing;
                    attributes.Width = 10d;
                    attributes.Height = 10d;
                    GraffitiDrawing = attributes;
                }
                RaisePropertyChanged("LargeChecked");
            }
        }

        /// <summary>
        /// Each colour option sets GraffitiDrawing.Color only when it is set to true; black is the
        /// starting choice.
        /// </summary>
        private bool _blackchecked = true;
        public bool BlackChecked
        {
            get { return _blackchecked; }
            set
            {
                _blackchecked = value;
                if (value)
                {
                    GraffitiDrawing.Color = Colors.Black;
                }
                RaisePropertyChanged("BlackChecked");
            }
        }

        private bool _redchecked;
        public bool RedChecked
        {
            get { return _redchecked; }
            set
            {
                _redchecked = value;
                if (value)
                {
                    GraffitiDrawing.Color = Colors.Red;
                }
                RaisePropertyChanged("RedChecked");
            }
        }

        private bool _bluechecked;
        public bool BlueChecked
        {
            get { return _bluechecked; }
            set
            {
                _bluechecked = value;
                if (value)
                {
                    GraffitiDrawing.Color = Colors.Blue;
                }
                RaisePropertyChanged("BlueChecked");
            }
        }

        private bool _greenchecked;
        public bool GreenChecked
        {
            get { return _greenchecked; }
            set
            {
                _greenchecked = value;
                if (value)
                {
                    GraffitiDrawing.Color = Colors.Green;
                }
                RaisePropertyChanged("GreenChecked");
            }
        }

        private bool _yellowchecked;
        public bool YellowChecked
        {
            get { return _yellowchecked; }
            set
            {
                _yellowchecked = value;
                if (value)
                {
                    GraffitiDrawing.Color = Colors.Yellow;
                }
                RaisePropertyChanged("YellowChecked");
            }
        }

        #endregion // "落書き"

        /// <summary>
        /// ウインドウを閉じる処理
        /// </summary>
        public Action CloseAction { get; set; }

        #endregion // プロパティ

        #region 状態

        /// <summary>
        /// Not bindable: setting it raises no change but drives the media directly. Play calls
        /// SetPlaying, Pause calls SetPause, Stop calls SetStop, and None does nothing. Each
        /// assignment acts again even when the value is unchanged.
        /// </summary>
        private PlaybackState _tbpState;
        public PlaybackState TBPState
        {
            get { return _tbpState; }
            set
            {
                _tbpState = value;
                switch (value)
                {
                    case PlaybackState.Play: SetPlaying(); break;
                    case PlaybackState.Pause: SetPause(); break;
                    case PlaybackState.Stop: SetStop(); break;
                }
            }
        }

        /// <summary>
        /// Busy flag for block loading. VelmeRaPlayBegin and VelmeRaPlayChange set it, and
        /// PlayStart, the media failure handlers, the end-of-content branch and Cleanup clear it.
        /// </summary>
        private bool _isWaiting;
        /// <summary>
        /// 待機中(変更中・準備中)状態を取得・設定する
        /// </summary>
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set
            {
                _isWaiting = value;
                RaisePropertyChanged("IsWaiting");
                if (waitTimer.IsEnabled)
                {
                    waitTimer.Stop();
                }
                // True restarts the 20-second waitTimer from zero; false only stops it.
                if (value)
                {
                    waitTimer.Start();
                }
            }
        }

        /// <summary>
        /// 高度教示録画ファイルの読込クラス
        /// </summary>
        private VelmeRaFileReader tb_File;
        /// <summary>
        /// VelmeRaFileReaderクラスのGetResourcesメソッドで取得した
        /// 描画データ全体配列から該当ブロック番号のみのデータ配列を作成して描画を行うためのクラス
        /// </summary>
        private TBCDrawer tb_Draw;
        /// <summary>
        /// 再生要求の再生状態
        /// </summary>
        private PlayType tbpPlayType;

        /// <summary>
        /// 高度教示録画ファイルの全体再生時間
        /// </summary>
        private TimeSpan[] tb_PlayTimes;

        #endregion  // 状態

        #region 総合教材コンテンツ

        /// <summary>
        /// 総合教材コンテンツファイルの読込クラス
        /// </summary>
        private TBCFileReader tbcFReader;
        /// <summary>
        /// 総合教材コンテンツの描画を行うためのクラス
        /// </summary>
        private TBCDrawer tbcDrawer;
        /// <summary>
        /// 総合教材コンテンツの背景制御を行うためのクラス
        /// </summary>
        private TBCOperator tbcOperator;
        /// <summary>
        /// 解答番号を管理するリスト
        /// </summary>
        private IList<int> answerBlkList;

        #endregion  // 総合教材コンテンツ

        #region 共通部分

        /// <summary>
        /// 教材の遷移時に画像の読込以外の処理を保留にするフラグ
        /// </summary>
        private bool isMediaWait;
        /// <summary>
        /// 動画や音声ファイルの準備中にタイムアウト判定を行うタイマー
        /// </summary>
        private DispatcherTimer waitTimer;

        /// <summary>
        /// 実線描画用のビットマップ
        /// </summary>
        private DrawableBitmap tbp_ActRTBmp;
        /// <summary>
        /// ペン線描画用のビットマップ
        /// </summary>
        private DrawableBitmap tbp_PenRTBmp;
        /// <summary>
        /// 補助線描画用のビットマップ
        /// </summary>
        private DrawableBitmap tbp_AuxRTBmp;

        /// <summary>
        /// ドラッグ位置情報の来歴を記憶する
        /// </summary>
        private int tbp_DwStart, tbp_DwEnd;

        /// <summary>
        /// 全体再生時間取得時のカウンター
        /// </summary>
        private int getCounter;

        /// <summary>
        /// 音声再生用MEDIAクラス（Win7まで）
        /// </summary>
        private MediaPlayer tbp_Audio;
        /// <summary>
        /// 音声再生用MEDIAクラス（Win8以降）
        /// </summary>
        private GartaNix.ViewModels.MFPlayer tbp_MFPlayer;

        #endregion  // 共通部分

        #region タイマー宣言

        /// <summary>
        /// 誤入力判定のために使用するタイマー
        /// </summary>
        private DispatcherTimer keypressTimer;
        /// <summary>
        /// 一時状態表示をクリアするタイマー
        /// </summary>
        private DispatcherTimer tmpstateTimer;

        /// <summary>
        /// 250 ms timer that copies the audio position into SeekValue and CurrentTime. The
        /// audio-opened handlers start it, and SetPlaySound, Cleanup and the end-of-content branch
        /// stop it.
        /// </summary>
        private DispatcherTimer audiotickTimer;

        /// <summary>
        /// 10 ms timer that replays drawing data and content control up to the audio position.
        /// </summary>
        private DispatcherTimer handdrawTimer;

        /// <summary>
        /// 2.5-second timer that empties ResultText and so closes the result popup.
        /// </summary>
        private DispatcherTimer popupTimer;

        #endregion  // タイマー宣言

        #region 初期化処理のフィールドの実体

        /// <summary>
        /// Settings store handed to StartUp. SettingUpdate, ShutDown and PlayerGrid_MouseEvent read
        /// it, so StartUp must run before any of them.
        /// </summary>
        private XmlSettings tbp_settings;

        private TimeSpan holdSpan;

        /// <summary>
        /// Names of the keys pressed so far toward the supervisor sequence. It is emptied when it
        /// reaches seven characters or after 1.5 seconds without a key.
        /// </summary>
        private string inputKey;

        /// <summary>
        /// True only around the first assignment in WindowFittingBackImage. window_SizeChanged
        /// schedules the fit-to-screen pass only while it is true.
        /// </summary>
        private bool imgFit;

        /// <summary>
        /// 0-based number of the current block. VelmeRaPlayChange also allows it to equal the block
        /// count, which means playback has run past the last block.
        /// </summary>
        private int tbp_Plynum;

        /// <summary>
        /// True while the speed slider is dragged, telling the PlaySpeed setter to store values
        /// without applying them.
        /// </summary>
        private bool tbp_RateSeek;

        /// <summary>
        /// Capture area passed to CaptureArea. While it is Rect.Empty, ScreenCapture does nothing
        /// and returns false.
        /// </summary>
        private Rect capArea;

        /// <summary>
        /// Combined geometry supplied for rectangle capture. Geometry1 is the whole area and
        /// Geometry2 the selection drawn during the drag; the field is null outside rectangle
        /// selection.
        /// </summary>
        private CombinedGeometry capGeometry;

        /// <summary>
        /// Point where the selection drag started, in the capture path's coordinates. capTrim
        /// records whether a drag is in progress.
        /// </summary>
        private Point capPosition;
        private bool capTrim;

        /// <summary>
        /// Bar visibility and window state saved on entering full screen and restored on leaving.
        /// The constructor seeds them from the backing fields' defaults.
        /// </summary>
        private Visibility keepmenuBar;
        private Visibility keepcontrolBox;
        private Visibility keepstatusBar;
        private WindowState keepplayerState;

        /// <summary>
        /// Set after a windowed double-click, so the next button release on the player grid is
        /// ignored once.
        /// </summary>
        private bool pressChk;
        /// <summary>
        /// Click count and position recorded at button press by PlayGrid_DragEvent. The release
        /// handler uses them to detect double-clicks and measure swipe distance.
        /// </summary>
        private int pressCnt;
        private Point pressPoint;

        /// <summary>
        /// Pen and eraser cursors for scribbling, loaded from resources in the constructor.
        /// </summary>
        private Cursor graffitiPen;
        private Cursor graffitiEraser;

        /// <summary>
        /// startUpdate decides the startup update check, viewFit whether each playback start fits
        /// the window to the background, and seekDisplay whether slider hover shows thumbnails.
        /// SettingUpdate re-reads the last two.
        /// </summary>
        private bool startUpdate;
        private bool viewFit;
        private bool seekDisplay;

        /// <summary>
        /// Index of the thumbnail last put into SeekView, kept as text. Empty text forces the next
        /// hover to set SeekView again.
        /// </summary>
        private string seekPrevNum;
        /// <summary>
        /// Number of seek thumbnails for the current block, or SettingData.TBP_SEEK_NONE when none
        /// are built.
        /// </summary>
        private int seekPrevMax;
        /// <summary>
        /// Thumbnails for the current recording block, stored by the continuation in
        /// SeekViewCreating.
        /// </summary>
        private List<BitmapSource> seekviewList;
        private Task seekviewTask;
        /// <summary>
        /// Source whose token the running thumbnail build observes. A cancelled source cannot be
        /// reset, so every cancel is followed by a new source.
        /// </summary>
        private CancellationTokenSource seekviewCancel;

        // Windows8以降であるか
        private bool win8Later;
        /// <summary>
        /// UI用Dispatcher.Invokeを指定するタスクスケジューラ
        /// </summary>
        private TaskScheduler uiScheduler;

        #endregion  // 初期化処理のフィールドの実体

        #region コンストラクタ

        /// <summary>
        /// Creates the timers first because setters used further down touch them: IsWaiting uses
        /// waitTimer, and the ResultText, ProgressState and SpecialState setters use popupTimer and
        /// tmpstateTimer.
        /// </summary>
        public MainViewModel()
        {
            MainTitle = Application.Current.TryFindResource("title") as string;

            keypressTimer = new DispatcherTimer();
            // A pause longer than 1.5 seconds between keys restarts the supervisor sequence.
            keypressTimer.Interval = TimeSpan.FromMilliseconds(1500);
            keypressTimer.Tick += keypressTimer_Tick;

            tmpstateTimer = new DispatcherTimer();
            // Temporary status messages stay for 5 seconds.
            tmpstateTimer.Interval = TimeSpan.FromMilliseconds(5000);
            tmpstateTimer.Tick += tmpstatetimer_Tick;

            audiotickTimer = new DispatcherTimer();
            // The seek bar and time display refresh four times a second.
            audiotickTimer.Interval = TimeSpan.FromMilliseconds(250);
            audiotickTimer.Tick += audiotickTimer_Tick;

            handdrawTimer = new DispatcherTimer();
            // Sets the drawing replay granularity: each tick replays about 10 ms of recorded
            // drawing.
            handdrawTimer.Interval = TimeSpan.FromMilliseconds(10);
            handdrawTimer.Tick += handdrawTimer_Tick;

            popupTimer = new DispatcherTimer();
            popupTimer.Interval = TimeSpan.FromMilliseconds(2500);
            popupTimer.Tick += PopupTimer_Tick;

            waitTimer = new DispatcherTimer();
            // A block still loading after 20 seconds reaches WaitTimer_Tick.
            waitTimer.Interval = TimeSpan.FromSeconds(20);
            waitTimer.Tick += WaitTimer_Tick;

            inputKey = string.Empty;

            imgFit = false;

            // Runs before any player exists. The TBPState setter has no case for None, so no
            // player is touched.
            TBPState = PlaybackState.None;

            tbp_Plynum = 0;

            tbpPlayType = PlayType.NONE;
            DisplaySize = Size.Empty;
            AnswerCollection = new ObservableCollection<AnswersRect>();
            LinkName = string.Empty;
            LinkAddress = string.Empty;
            answerBlkList = new List<int> { };
            isMediaWait = false;
            IsWaiting = false;

            // Captured from the constructing thread, so the view model must be created on the UI
            // thread. StartupUpdate and SeekViewCreating run their continuations on it.
            uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            holdSpan = TimeSpan.Zero;

            tbp_Seek = false;

            tbp_DwStart = 0;
            tbp_DwEnd = 0;

            capArea = Rect.Empty;
            capGeometry = null;
            capPosition = default(Point);
            capTrim = false;

            pressChk = false;
            pressCnt = 0;
            pressPoint = default(Point);

            // Copies of the default visibility and state, so leaving full screen before ever
            // entering it restores the defaults.
            keepmenuBar = _menuvisible;
            keepcontrolBox = _controlvisible;
            keepstatusBar = _statusvisible;
            keepplayerState = _playerstate;

            // Version 6.2 and above counts as Windows 8 or later. The flag decides, once, which
            // audio player is created below.
            if ((Environment.OSVersion.Version.Major > 6) ||
                ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor >= 2)))
            {
                win8Later = true;
            }
            else
            {
                win8Later = false;
            }
            // The BackImage setter also sets BackSize to the placeholder's pixel size.
            using (MemoryStream ms = new MemoryStream())
            {
                VelmeRaPlayer.Properties.Resources.tbp_initial.Save(ms, Drawing.Imaging.ImageFormat.Png);
                BackImage = new WriteableBitmap(BitmapFrame.Create(ms));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                VelmeRaPlayer.Properties.Resources.tbp_play.Save(ms, Drawing.Imaging.ImageFormat.Png);
                PlayPauseImage = new WriteableBitmap(BitmapFrame.Create(ms));
            }
            // LoopONOFF and MuteONOFF are only read here, and both are false by default. Running
            // the MuteONOFF setter this early would reach tbp_MFPlayer or tbp_Audio before either
            // exists.
            using (MemoryStream ms = new MemoryStream())
            {
                if (LoopONOFF)
                {
                    VelmeRaPlayer.Properties.Resources.tbp_repeat_on.Save(ms, Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    VelmeRaPlayer.Properties.Resources.tbp_repeat_off.Save(ms, Drawing.Imaging.ImageFormat.Png);
                }
                LoopImage = new WriteableBitmap(BitmapFrame.Create(ms));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                if (MuteONOFF)
                {
                    VelmeRaPlayer.Properties.Resources.tbp_mute.Save(ms, Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    VelmeRaPlayer.Properties.Resources.tbp_volume.Save(ms, Drawing.Imaging.ImageFormat.Png);
                }
                MuteImage = new WriteableBitmap(BitmapFrame.Create(ms));
            }

            // Manual behaviour lets the Play, Pause and Stop calls control the video.
            // ScrubbingEnabled makes seeking while paused show the frame at the new position.
            BackgroundMedia = new MediaElement();
            BackgroundMedia.LoadedBehavior = MediaState.Manual;
            BackgroundMedia.ScrubbingEnabled = true;
            BackgroundMedia.MediaOpened += BackgroundMedia_MediaOpened;
            BackgroundMedia.MediaEnded += BackgroundMedia_MediaEnded;
            BackgroundMedia.MediaFailed += BackgroundMedia_MediaFailed;

            // Only one of tbp_MFPlayer and tbp_Audio is created and the other stays null, so every
            // use sits inside a branch on win8Later.
            if (win8Later)
            {
                tbp_MFPlayer = new GartaNix.ViewModels.MFPlayer();
                tbp_MFPlayer.MediaOpened += MFPlayer_MediaOpened;
                tbp_MFPlayer.MediaFailed += MFPlayer_MediaFailed;
                tbp_MFPlayer.MediaEnded += MFPlayer_MediaEnded;
            }
            else
            {
                tbp_Audio = new MediaPlayer();
                tbp_Audio.MediaEnded += tbp_Audio_MediaEnded;
                tbp_Audio.MediaFailed += tbp_Audio_MediaFailed;
                tbp_Audio.MediaOpened += tbp_Audio_MediaOpened;
            }

            graffitiPen = new Cursor(new MemoryStream(VelmeRaPlayer.Properties.Resources.tbp_pen));
            graffitiEraser = new Cursor(new MemoryStream(VelmeRaPlayer.Properties.Resources.tbp_erase));

            // Initial source for the first thumbnail build.
            seekviewCancel = new CancellationTokenSource();
        }

        #endregion  // コンストラクタ

        #region コマンド

        #region CmdAnswerSelect

        /// <summary>
        /// Command for an answer area. It stores the area's 1-based block numbers in answerBlkList
        /// and jumps to the first one, so numbers 6 and 7 move to block index 5. PreviousBlock and
        /// NextBlock then stay inside that list.
        /// </summary>
        private RelayCommand _cmdAnswerSelect;
        public RelayCommand CmdAnswerSelect
        {
            get
            {
                if (_cmdAnswerSelect == null)
                {
                    _cmdAnswerSelect = new RelayCommand(param =>
                    {
                        if (param is AnswersRect)
                        {
                            AnswersRect aR = param as AnswersRect;
                            answerBlkList = aR.NumberList;
                            VelmeRaPlayChange(answerBlkList[0] - 1);
                        }
                    });
                }
                return _cmdAnswerSelect;
            }
        }

        #endregion  // CmdAnswerSelect

        #region CmdLinkSelect

        /// <summary>
        /// Command that opens a link. Only absolute http or https addresses pass GetWebUri;
        /// anything else returns quietly.
        /// </summary>
        private RelayCommand _cmdLinkSelect;
        public RelayCommand CmdLinkSelect
        {
            get
            {
                if (_cmdLinkSelect == null)
                {
                    _cmdLinkSelect = new RelayCommand(param =>
                    {
                        if (param is string)
                        {
                            Uri linkUri = GetWebUri(param as string);
                            if (linkUri == null)
                            {
                                return;
                            }
                            string address = linkUri.AbsoluteUri;
                            // Tries the shell with the bare address first, then the two named
                            // executables. An exception from the last attempt leaves the command.
                            try
                            {
                                Process.Start(address);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    Process.Start("iexplore.exe", address);
                                }
                                catch (Exception)
                                {
                                    Process.Start("explorer.exe", address);
                                }
                            }
                        }
                    });
                }
                return _cmdLinkSelect;
            }
        }

        #endregion  // CmdLinkSelect

        #endregion  // コマンド

        #region メソッド

        #region "初期化処理メソッド"

        /// <summary>
        /// 初期化の処理
        /// </summary>
        /// <param name="_settings">XML設定ファイル</param>
        public void StartUp(XmlSettings _settings)
        {
            tbp_settings = _settings;
            startUpdate = Convert.ToBoolean(tbp_settings.GetSetting("Main", "Update", true.ToString()));
            // 音量値の取得
            PlayVolume = Convert.ToDouble(tbp_settings.GetSetting("Main", "Volume", PlayVolume.ToString()));
            viewFit = Convert.ToBoolean(tbp_settings.GetSetting("View", "BGFit", false.ToString()));
            seekDisplay = Convert.ToBoolean(tbp_settings.GetSetting("View", "Seek", false.ToString()));

            // Media mode disables the update menu and skips the check; otherwise the "Update"
            // setting decides.
            UpdateEnabled = (!App.MediaMode);
            if (!App.MediaMode && startUpdate)
            {
                StartupUpdate();
            }
        }

        /// <summary>
        /// アプリケーションの起動時にアップデートを確認する
        /// </summary>
        private void StartupUpdate()
        {
            // The check runs on the thread pool, and any exception there counts as "no update", so
            // the continuation always gets a result.
            Task.Run(() =>
             {
                 try
                 {
                     PlayerUpdate.DeleteUpdateLog();
                     return PlayerUpdate.UpdateCheck();
                 }
                 catch (Exception)
                 {
                     return false;
                 }
             }).ContinueWith(update =>
             {
                 // The continuation runs on the UI thread through uiScheduler and requests the
                 // updater window via Messenger. IsUpdate is read as soon as Send returns, and
                 // true closes the main window through CloseAction.
                 if (update.Result)
                 {
                     WindowMessage message = new WindowMessage(this)
                     {
                         Type = WinMsgType.Updater,
                         Context = new UpdateViewModel(true)
                     };
                     Messenger.Default.Send(this, message);

                     if ((message.Context as UpdateViewModel).IsUpdate)
                     {
                         CloseAction();
                     }
                 }
             }, uiScheduler);
        }

        /// <summary>
        /// ドラッグ＆ドロップされたファイルの拡張子の確認を行う
        /// </summary>
        /// <param name="files">ドラッグ＆ドロップされたファイルのパス配列</param>
        /// <returns></returns>
        public bool DragFileCheck(string[] files)
        {
            // Accepts exactly one file. The path is upper-cased before each EndsWith, so the
            // extension lists must hold upper-case entries to match.
            if (files.Count() != 1)
            {
                return false;
            }
            foreach (string ext in FileCommons.TB_FILEEXTENSIONS)
            {
                if (files[0].ToUpper().EndsWith(ext))
                {
                    return true;
                }
            }
            foreach (string ext in FileCommons.TB_PACKEXTENSIONS)
            {
                if (files[0].ToUpper().EndsWith(ext))
                {
                    return true;
                }
            }
            foreach (string ext in TBCCommons.TBC_EXTENSIONS)
            {
                if (files[0].ToUpper().EndsWith(ext))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// スーパーバイザーモードになるように文字列を判定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeat events are ignored, so a held key adds only one entry to the sequence.
            if (e.IsRepeat)
            {
                return;
            }
            // Escape acts only in full screen, where FullScreen switches back to the window.
            if (e.Key == Key.Escape && PlayerStyle == WindowStyle.None)
            {
                FullScreen();
                return;
            }
            if (e.Key == Key.Delete && ScribbleChecked)
            {
                GraffitiStrokes.Clear();
                return;
            }
            // While audio is playing, keys go no further, so the supervisor sequence can only be
            // typed while playback is paused, stopped or empty.
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio && TBPState == PlaybackState.Play)
                {
                    return;
                }
            }
            else
            {
                if (tbp_Audio.Source != null && TBPState == PlaybackState.Play)
                {
                    return;
                }
            }
            if (keypressTimer.IsEnabled)
            {
                keypressTimer.Stop();
            }
            // Key.ToString gives a single letter for letter keys, so seven letter presses fill a
            // seven-character buffer. Most other keys have longer names and count by their full
            // length.
            inputKey += e.Key.ToString();
            // Only a length of exactly seven is compared, and a mismatch empties the buffer. A
            // buffer that grows past seven is emptied only by the 1.5-second timer.
            if (inputKey.Length == "VELMERA".Length)
            {
                if (inputKey == "VELMERA")
                {
                    // The message is chosen from the state before the flip, so it names the state
                    // being switched to.
                    if (IsSupervisor)
                    {
                        ExtractionVisible = Visibility.Collapsed;
                        SpecialState = "SV mode OFF";
                    }
                    else
                    {
                        ExtractionVisible = Visibility.Visible;
                        SpecialState = "SV mode ON";
                    }
                    IsSupervisor = !IsSupervisor;
                }
                inputKey = string.Empty;
            }
            // Restarted after every key, so the sequence must be typed with less than 1.5 seconds
            // between keys.
            keypressTimer.Start();
        }

        /// <summary>
        /// Fires 1.5 seconds after the last key and drops the partial sequence.
        /// </summary>
        private void keypressTimer_Tick(object sender, EventArgs e)
        {
            inputKey = string.Empty;
            (sender as DispatcherTimer).Stop();
        }

        /// <summary>
        /// ウインドウサイズを画像サイズに合わせて調整する機能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ウインドウサイズの変更に合わせてcapGeometryのRectを変える
            if (capGeometry != null)
            {
                // Uses capArea as last given to CaptureArea, so the full-area rectangle of the
                // selection follows that size.
                capGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0, capArea.Width, capArea.Height));
            }
            // While imgFit is set, a one-shot 100 ms timer carries the window in its Tag to
            // sizeFit_Tick, so the window is checked against the screen after this event returns.
            // The sender must be the Window.
            if (imgFit)
            {
                DispatcherTimer dtimer = new DispatcherTimer();
                dtimer.Interval = TimeSpan.FromMilliseconds(100);
                dtimer.Tag = sender;
                dtimer.Tick += sizeFit_Tick;
                dtimer.Start();
            }
        }

        /// <summary>
        /// One-shot: it stops its own timer, then keeps the window inside the working area of the
        /// screen that holds the window's top-left corner.
        /// </summary>
        private void sizeFit_Tick(object sender, EventArgs e)
        {
            DispatcherTimer dtimer = sender as DispatcherTimer;
            dtimer.Stop();
            Window win = dtimer.Tag as Window;

            // The working area comes in device pixels while Window positions are in
            // device-independent units, so it is divided by the DPI scale below.
            Drawing.Rectangle working = Forms.Screen.GetWorkingArea(new Drawing.Point((int)win.Left, (int)win.Top));
            // スケーリングを考慮したウインドウサイズの取得
            float dpiScale;
            // The scale is the main window's horizontal DPI over TBCDrawer.DPI_DEFAULT. At a scale
            // of 1 the working area is used as it is.
            using (var graphics = Drawing.Graphics.FromHwnd(new WindowInteropHelper(Application.Current.MainWindow).Handle))
                dpiScale = (int)graphics.DpiX / TBCDrawer.DPI_DEFAULT;
            if (dpiScale != 1f)
            {
                working = new Drawing.Rectangle()
                {
                    X = (int)(working.X / dpiScale),
                    Y = (int)(working.Y / dpiScale),
                    Width = (int)(working.Width / dpiScale),
                    Height = (int)(working.Height / dpiScale),
                };
            }
            // A window larger than the working area in either direction is moved to the area's
            // top-left corner and shrunk to fit. A window that fits is only shifted back inside.
            if (working.Width < win.ActualWidth || working.Height < win.ActualHeight)
            {
                win.Left = working.Left;
                win.Top = working.Top;
                win.Width = Math.Min(working.Width, win.ActualWidth);
                win.Height = Math.Min(working.Height, win.ActualHeight);
            }
            else
            {
                if (win.Left + win.Width > working.Right)
                {
                    // Example: a working-area right edge of 1280 with Left 900 and Width 500 gives
                    // Left 780, so the right edge lands on 1280.
                    win.Left = working.Right - win.Width;
                }
                if (win.Top + win.Height > working.Bottom)
                {
                    win.Top = working.Bottom - win.Height;
                }
            }
        }

        #endregion "初期化処理メソッド"

        #region ファイル読込メソッド

        /// <summary>
        /// オブジェクトのリソースを開放する
        /// </summary>
        private void Cleanup()
        {
            // Stop Each Timers
            if (handdrawTimer.IsEnabled)
            {
                // The playback timers are stopped first, so no tick touches the objects released
                // below. tmpstateTimer and popupTimer keep running, so current messages still
                // clear on time.
                handdrawTimer.Stop();
            }
            if (audiotickTimer.IsEnabled)
            {
                audiotickTimer.Stop();
            }
            if (keypressTimer.IsEnabled)
            {
                keypressTimer.Stop();
            }
            if (waitTimer.IsEnabled)
            {
                waitTimer.Stop();
            }

            // Cleanup Object
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio)
                {
                    tbp_MFPlayer.CloseMedia();
                }
            }
            else
            {
                if (tbp_Audio.Source != null)
                {
                    // On the pre-Windows 8 path, the file open in tbp_Audio is deleted after
                    // Close, whatever its origin. Errors while deleting are ignored, and the file
                    // may then remain.
                    string deleteTarget = tbp_Audio.Source.LocalPath;
                    tbp_Audio.Close();
                    try
                    {
                        if (File.Exists(deleteTarget))
                        {
                            File.Delete(deleteTarget);
                        }
                    }
                    catch (Exception) { }
                }
            }
            DrawCleanup();

            // Thumbnails are dropped, and an unfinished build is cancelled with a new token source
            // prepared for the next one. The cancelled build's continuation then does not store
            // its list.
            if (seekviewList != null && seekviewList.Count > 0)
            {
                seekviewList.Clear();
                seekviewList = null;
            }
            SeekView = null;
            if (seekviewTask != null && !seekviewTask.IsCompleted)
            {
                seekviewCancel.Cancel();
                seekviewCancel = new CancellationTokenSource();
            }

            if (URLVisible == Visibility.Visible)
            {
                URLVisible = Visibility.Hidden;
            }
            if (BackgroundMedia.Source != null)
            {
                // 背景動画の一時ファイルを削除する
                string deleteTarget = BackgroundMedia.Source.LocalPath;
                // Close and clearing Source come before the delete, so the element no longer holds
                // the file.
                BackgroundMedia.Close();
                BackgroundMedia.Source = null;
                try
                {
                    if (File.Exists(deleteTarget))
                    {
                        File.Delete(deleteTarget);
                    }
                }
                catch (Exception) { }
            }
            if (tb_Draw != null)
            {
                tb_Draw = null;
            }
            if (tb_File != null)
            {
                // Only the recording reader is disposed; the content reader, drawers and operator
                // are just released.
                tb_File.Dispose();
                tb_File = null;
            }
            if (tbcDrawer != null)
            {
                tbcDrawer = null;
            }
            if (tbcOperator != null)
            {
                tbcOperator = null;
            }
            if (tbcFReader != null)
            {
                tbcFReader = null;
            }

            // Resets the per-file display and answer state. The chapter list, loop flag and speed
            // are not touched here.
            DisplaySize = Size.Empty;
            AnswerCollection.Clear();
            LinkName = string.Empty;
            LinkAddress = string.Empty;
            IsWaiting = false;
            isMediaWait = false;
            answerBlkList.Clear();
        }

        private void DrawCleanup()
        {
            if (tbp_ActRTBmp != null)
            {
                tbp_ActRTBmp.Dispose();
                tbp_ActRTBmp = null;
            }
            if (tbp_PenRTBmp != null)
            {
                tbp_PenRTBmp.Dispose();
                tbp_PenRTBmp = null;
            }
            if (tbp_AuxRTBmp != null)
            {
                tbp_AuxRTBmp.Dispose();
                tbp_AuxRTBmp = null;
            }
            DrawImage = null;
            AuxImage = null;
            PenImage = null;
        }

        /// <summary>
        /// アプリケーションの終了時の処理
        /// </summary>
        public void ShutDown()
        {
            // Releases the current file first, then empties the status texts, which also stops
            // their timers.
            Cleanup();

            ProgressState = string.Empty;
            SpecialState = string.Empty;
            ResultText = string.Empty;
            // The Windows 8 player is disposed only at shutdown; Cleanup merely closes its media.
            if (win8Later && tbp_MFPlayer != null)
            {
                tbp_MFPlayer.Dispose();
                tbp_MFPlayer = null;
            }

            // Volume is the only value written back, and tbp_settings must have been set by
            // StartUp.
            tbp_settings.SetSetting("Main", "Volume", PlayVolume.ToString());
            tbp_settings.SettingsSave();
        }

        #region "ファイル読込メソッド"

        /// <summary>
        /// ドラッグ＆ドロップまたはファイル-開くで与えられたパスのファイルを開く
        /// </summary>
        /// <param name="openpath"></param>
        /// <returns></returns>
        public bool FileOpen(string openpath)
        {
            // An empty path opens a file dialog whose filter names recordings, packages and the
            // types from TBCommons.GetTBFilter. Cancelling it returns false.
            if (string.IsNullOrEmpty(openpath))
            {
                string dtitle = Application.Current.TryFindResource("dopen") as string;
                string dfilter = string.Format("{0}{1}・{2}", Application.Current.TryFindResource("tbname") as string,
                                                              Application.Current.TryFindResource("tbfile") as string,
                                                              Application.Current.TryFindResource("tbpack") as string);
                dfilter += " " + TBCommons.GetTBFilter(true);
                openpath = tbpFileManager.SelectFile(dtitle, dfilter, string.Empty);
            }
            if (string.IsNullOrEmpty(openpath))
            {
                return false;
            }
            // Pauses the media without changing TBPState, so the icon and state still say Play
            // while the dialog and checks run.
            if (TBPState == PlaybackState.Play && (tb_File != null || tbcFReader != null))
            {
                SetPause();
            }
            try
            {
                bool result;
                // Files that TBCFileReader does not recognise are tried as recordings; everything
                // else is read as content.
                if (TBCFileReader.GetCategory(openpath) == FileCategory.None)
                {
                    VelmeRaFileReader tbReader = new VelmeRaFileReader();
                    TBOCategory fileType = VelmeRaFileReader.FileIdentify(openpath);
                    // Categories from Common up to, but not including, Package are playable
                    // recordings. Package is unpacked, and any other category returns false.
                    if (fileType >= TBOCategory.Common && fileType < TBOCategory.Package)
                    {
                        tbReader.Read(openpath, true);
                        // The checks run before Cleanup, so a rejected file leaves the current one
                        // in place, and the new reader is disposed.
                        if (result = SpecificTypeCheck(tbReader))
                        {
                            MainTitle = Path.GetFileNameWithoutExtension(tbReader.FilePath) + period;
                            // The old file is released only after the new one has passed. The new
                            // reader then becomes current, the total time is gathered and playback
                            // starts at block 0.
                            if (tb_File != null || tbcFReader != null)
                            {
                                Cleanup();
                            }
                            tb_File = tbReader;
                            tbpPlayType = PlayType.TBO;
                            GetTotalTime(tbReader);
                            result = VelmeRaPlayBegin(0);
                        }
                        else
                        {
                            tbReader.Dispose();
                            MainTitle = Application.Current.TryFindResource("title") as string;
                        }
                    }
                    else if (fileType == TBOCategory.Package)
                    {
                        // Packages are not played. After a folder is chosen, an external unpacking
                        // program runs without a window, and this call waits until it exits; exit
                        // code 0 counts as success.
                        string savedir = tbpFileManager.UnpackSave_Dialog(string.Empty);
                        if (string.IsNullOrEmpty(savedir))
                        {
                            result = false;
                            // Appends to ProgressState, so the message follows any text already
                            // there and restarts the 5-second timer.
                            ProgressState += Application.Current.TryFindResource("misfailure") as string;
                        }
                        else
                        {
                            Process process;
                            ProcessStartInfo pstartInfo = new ProcessStartInfo();
                            pstartInfo.FileName = Path.Combine(App.ExePath, tbpCommon.UNTBPK_EXE);
                            // Both paths are wrapped in double quotes, so paths with spaces arrive
                            // as single arguments.
                            pstartInfo.Arguments = "\"" + openpath + "\" \"" + savedir + "\"";
                            pstartInfo.CreateNoWindow = true;
                            pstartInfo.UseShellExecute = false;
                            process = Process.Start(pstartInfo);
                            process.WaitForExit();
                            if (process.ExitCode == 0)
                            {
                                result = true;
                                ProgressState += Application.Current.TryFindResource("missuccess") as string;
                            }
                            else
                            {
                                result = false;
                                ProgressState += Application.Current.TryFindResource("misfailure") as string;
                            }
                            process.Dispose();
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    TBCFileReader tbcReader = new TBCFileReader();
                    tbcReader.Read(openpath);
                    if (result = SpecificTypeCheck(tbcReader))
                    {
                        MainTitle = Path.GetFileNameWithoutExtension(tbcReader.FilePath) + period;
                        if (tb_File != null || tbcFReader != null)
                        {
                            Cleanup();
                        }
                        tbcFReader = tbcReader;
                        tbpPlayType = PlayType.TBC;
                        GetTotalTime(tbcReader);
                        result = VelmeRaPlayBegin(0);
                    }
                    else
                    {
                        tbcReader.Dispose();
                        MainTitle = Application.Current.TryFindResource("title") as string;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception from reading, checking or unpacking is shown as a message and
                // reported as failure.
                tbpMessage.ShowMessage(ex.Message, string.Empty);
                return false;
            }
        }

        /// <summary>
        /// 開く前の特定条件を満たすか確認するメソッド
        /// true：条件を満たす
        /// false：条件を満たさない
        /// </summary>
        /// <param name="tbProv"></param>
        /// <returns></returns>
        private bool SpecificTypeCheck(VelmeRaFileReader tbProv)
        {
            // メンバーのみの確認
            if (tbProv.IsMemberOnly)
            {
                // Member-only files open only in supervisor mode; anyone else gets a warning and
                // false.
                if (!IsSupervisor)
                {
                    tbpMessage.ShowWarning(Application.Current.TryFindResource("dmember") as string, string.Empty);
                    return false;
                }
            }
            // 有効期限
            period = string.Empty;
            // Each check resets period first, so only a file with a viewable period gets a title
            // suffix.
            if (tbProv.IsPeriod)
            {
                // Dates are compared by day. A period starting tomorrow is refused as too early
                // and one that ended yesterday as expired, while today at either end is allowed.
                Tuple<DateTime, DateTime> viewable = tbProv.GetViewablePeriod();
                DateTime[] vPeriod = { viewable.Item1, viewable.Item2 };
                if (!IsSupervisor)
                {
                    if (vPeriod[0].Date.CompareTo(DateTime.Today) > 0)
                    {
                        tbpMessage.ShowWarning(Application.Current.TryFindResource("dpbefore") as string, string.Empty);
                        return false;
                    }

                    // An expired file is also deleted from disk, and errors while deleting are
                    // ignored.
                    if (vPeriod[1].Date.CompareTo(DateTime.Today) < 0)
                    {
                        tbpMessage.ShowWarning(Application.Current.TryFindResource("dpafter") as string, string.Empty);
                        try
                        {
                            if (File.Exists(tbProv.FilePath))
                            {
                                File.Delete(tbProv.FilePath);
                            }
                        }
                        catch (Exception) { }
                        return false;
                    }
                }
                // Supervisors skip both date checks but still see the period, formatted with the
                // current culture's long date pattern.
                period = string.Format("＜{0} ～ {1}＞", vPeriod[0].ToString("D"), vPeriod[1].ToString("D"));
            }
            // パスワード
            if (tbProv.IsPassword)
            {
                // Outside supervisor mode, the password dialog is requested through Messenger and
                // its result is read when Send returns. In supervisor mode, the password is shown
                // in SpecialState for 5 seconds instead.
                string pass = tbProv.GetPasswords();
                if (!IsSupervisor)
                {
                    PasswordsViewModel passVM = new PasswordsViewModel(pass);
                    WindowMessage message = new WindowMessage(this);
                    message.Type = WinMsgType.Passwords;
                    message.Context = passVM;
                    Messenger.Default.Send(this, message);
                    if (!passVM.Result)
                    {
                        return false;
                    }
                }
                else
                {
                    SpecialState = "PASS:" + pass;
                }
            }
            // チャプター
            if (tbProv.IsChapter)
            {
                // GetChapters(true) supplies the whole combo-box list, and index 0 is selected
                // without a jump.
                ChapterList = tbProv.GetChapters(true);
                ChapterIndex = 0;
                ChapterVisible = Visibility.Visible;
            }
            else
            {
                ChapterVisible = Visibility.Collapsed;
            }
            // The loop flag comes from the file on every open. A speed-play file sets 2x, and
            // otherwise PlaySpeed keeps its previous value.
            LoopONOFF = tbProv.IsLoopPlay;
            if (tbProv.IsSpeedPlay)
            {
                PlaySpeed = 2d;
            }
            return true;
        }
        /// <summary>
        /// Applies the same checks to content files, minus the member-only rule, and builds its own
        /// chapter list.
        /// </summary>
        private bool SpecificTypeCheck(TBCFileReader tbProv)
        {
            // 視聴可能期間
            period = string.Empty;
            if (tbProv.IsPeriod)
            {
                Tuple<DateTime, DateTime> vPeriod = tbProv.GetViewablePeriod();
                if (!IsSupervisor)
                {
                    if (vPeriod.Item1.Date.CompareTo(DateTime.Today) > 0)
                    {
                        tbpMessage.ShowWarning(Application.Current.TryFindResource("dpbefore") as string, string.Empty);
                        return false;
                    }

                    if (vPeriod.Item2.Date.CompareTo(DateTime.Today) < 0)
                    {
                        tbpMessage.ShowWarning(Application.Current.TryFindResource("dpafter") as string, string.Empty);
                        try
                        {
                            if (File.Exists(tbProv.FilePath))
                            {
                                File.Delete(tbProv.FilePath);
                            }
                        }
                        catch (Exception) { }
                        return false;
                    }
                }
                period = string.Format("＜{0} ～ {1}＞", vPeriod.Item1.ToString("D"), vPeriod.Item2.ToString("D"));
            }
            // パスワード
            if (tbProv.IsPassword)
            {
                string pass = tbProv.GetPasswords();
                if (!IsSupervisor)
                {
                    PasswordsViewModel passVM = new PasswordsViewModel(pass);
                    WindowMessage message = new WindowMessage(this);
                    message.Type = WinMsgType.Passwords;
                    message.Context = passVM;
                    Messenger.Default.Send(this, message);
                    if (!passVM.Result)
                    {
                        return false;
                    }
                }
                else
                {
                    SpecialState = "PASS:" + pass;
                }
            }
            // チャプター
            if (tbProv.IsChapter)
            {
                IList<ChapterData> chapters = tbProv.GetChapter();
                // The "-Chapter-" entry with Number 0 fills index 0, so the ChapterIndex setter,
                // which skips index 0, maps file chapter k to combo index k.
                List<ChapterData> csList = new List<ChapterData> { new ChapterData(0, "-Chapter-") };
                foreach (ChapterData cD in chapters)
                {
                    csList.Add(new ChapterData(cD.Number, cD.Name));
                }
                ChapterList = csList.ToArray();
                ChapterIndex = 0;
                ChapterVisible = Visibility.Visible;
            }
            else
            {
                ChapterVisible = Visibility.Collapsed;
            }
            LoopONOFF = tbProv.IsLoopPlay;
            if (tbProv.IsSpeedPlay)
            {
                PlaySpeed = 2d;
            }
            return true;
        }

        /// <summary>
        /// TBOファイルの全体再生時間の取得を行う
        /// </summary>
        /// <param name="tbProv"></param>
        private void GetTotalTime(VelmeRaFileReader tbProv)
        {
            // A null duration list means the durations are not known yet, so a 1-second timer
            // polls for them, up to 10 times.
            if (tbProv.GetDuration() == null)
            {
                getCounter = 0;
                DispatcherTimer getTimer = new DispatcherTimer();
                getTimer.Interval = TimeSpan.FromMilliseconds(1000);
                getTimer.Tick += getTimer_Tick;
                getTimer.Start();
            }
            else
            {
                // The durations are summed from the first element: 00:01:30 and 00:02:45 give
                // "00:04:15". Aggregate without a seed throws InvalidOperationException for an
                // empty list.
                tb_PlayTimes = tbProv.GetDuration().ToArray();
                TotalTime = tb_PlayTimes.Aggregate((t1, t2) => t1.Add(t2)).ToString("hh\\:mm\\:ss");
            }
        }
        /// <summary>
        /// Content files get no polling, and their duration list is used at once.
        /// </summary>
        private void GetTotalTime(TBCFileReader tbProv)
        {
            tb_PlayTimes = tbProv.GetDuration().ToArray();
            TotalTime = tb_PlayTimes.Aggregate((t1, t2) => t1.Add(t2)).ToString("hh\\:mm\\:ss");
        }

        /// <summary>
        /// Polling tick: it stops when the recording has been closed, fills TotalTime once
        /// durations appear, and after the tenth empty poll shows the "misdtime" text instead.
        /// </summary>
        private void getTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer getTimer = sender as DispatcherTimer;
            if (tb_File == null)
            {
                getTimer.Stop();
            }
            else if (tb_File.GetDuration() != null)
            {
                tb_PlayTimes = tb_File.GetDuration().ToArray();
                TotalTime = tb_PlayTimes.Aggregate((t1, t2) => t1.Add(t2)).ToString("hh\\:mm\\:ss");
                getTimer.Stop();
            }
            else
            {
                getCounter++;
                if (getCounter >= 10)
                {
                    TotalTime = Application.Current.TryFindResource("misdtime") as string;
                    getTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Called when the link grid's visibility changes. Hiding empties the grid, and showing
        /// rebuilds it only when it is empty.
        /// </summary>
        public void ReferURL_IsVisibleChanged(object sender)
        {
            Grid urlGrid = sender as Grid;
            if (URLVisible != Visibility.Visible)
            {
                urlGrid.Children.Clear();
            }
            else
            {
                if (urlGrid.Children.Count <= 0)
                {
                    SetReferURL(urlGrid);
                }
            }
        }
        /// <summary>
        /// Places the recording's referenced links into the grid. Only recordings set URLVisible,
        /// so tb_File is the reader here.
        /// </summary>
        private void SetReferURL(Grid urlGrid)
        {
            // 参照URL情報を配列に格納
            ReferencedLink[] refURLs = tb_File.GetReferencedData();

            if (refURLs == null)
            {
                return;
            }

            int linkIndex = 0;
            // Links go into the odd columns and into all rows but the first and last, filling one
            // column top to bottom before the next. With 5 columns and 4 rows, links 0 to 3 land
            // in (1,1), (1,2), (3,1) and (3,2).
            for (int i = 1; i < urlGrid.ColumnDefinitions.Count; i += 2)
            {
                for (int j = 1; j < urlGrid.RowDefinitions.Count - 1; j++)
                {
                    // linkIndex advances for every cell, so an entry lacking a title or address
                    // leaves its cell empty and later links keep their places. Links beyond the
                    // last cell are not shown.
                    if (linkIndex < refURLs.Length && refURLs[linkIndex] != null && refURLs[linkIndex].Title != null && refURLs[linkIndex].Address != null)
                    {
                        double urlActualWidth = urlGrid.ColumnDefinitions[i].ActualWidth;
                        TextBlock refTB = new TextBlock();
                        refTB.Width = urlActualWidth;
                        refTB.VerticalAlignment = VerticalAlignment.Center;
                        refTB.TextTrimming = TextTrimming.CharacterEllipsis;
                        refTB.Foreground = new SolidColorBrush(refURLs[linkIndex].Color);

                        // Hyperlinkの作成
                        Hyperlink link = new Hyperlink();
                        link.Foreground = refTB.Foreground;
                        link.FontWeight = FontWeights.Bold;
                        // new Uri throws UriFormatException for an address that is not absolute.
                        link.NavigateUri = new Uri(refURLs[linkIndex].Address);
                        link.Inlines.Add(refURLs[linkIndex].Title + Environment.NewLine + refURLs[linkIndex].Address);
                        link.RequestNavigate += Hyperlink_RequestNavigate;
                        link.MouseEnter += Hyperlink_MouseEnter;
                        link.MouseLeave += Hyperlink_MouseLeave;

                        refTB.Inlines.Add(link);

                        // The Viewbox scales the two-line text to its cell. The text block's width
                        // is fixed to the column's actual width at build time.
                        Viewbox urlViewBox = new Viewbox();
                        urlViewBox.Child = refTB;
                        Grid.SetColumn(urlViewBox, i);
                        Grid.SetRow(urlViewBox, j);
                        urlGrid.Children.Add(urlViewBox);
                    }
                    linkIndex++;
                }
            }
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Uses the same rules as CmdLinkSelect: only http or https, the shell first and then
            // the two fallbacks. A missing Uri does nothing.
            Uri linkUri = e.Uri != null ? GetWebUri(e.Uri.ToString()) : null;
            if (linkUri == null)
            {
                return;
            }
            string address = linkUri.AbsoluteUri;
            try
            {
                Process.Start(address);
            }
            catch (Exception)
            {
                try
                {
                    Process.Start("iexplore.exe", address);
                }
                catch (Exception)
                {
                    Process.Start("explorer.exe", address);
                }
            }
        }
        /// <summary>
        /// Returns the parsed address only for an absolute http or https address; relative text and
        /// other schemes give null.
        /// </summary>
        private static Uri GetWebUri(string address)
        {
            Uri uri;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri;
            }
            return null;
        }
        /// <summary>
        /// Swaps the link colour for its complement around max plus min of the channels: R 200, G
        /// 50, B 0 gives a total of 200 and a hover colour of 0, 150, 200. Each result stays within
        /// 0 to 255 because every channel lies between min and max.
        /// </summary>
        private static void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link != null)
            {
                SolidColorBrush brush = link.Foreground as SolidColorBrush;
                ushort max = Math.Max(Math.Max(brush.Color.R, brush.Color.G), brush.Color.B);
                ushort min = Math.Min(brush.Color.R, brush.Color.G);
                min = Math.Min(min, brush.Color.B);
                ushort totalval = (ushort)(max + min);
                link.Foreground = new SolidColorBrush(Color.FromRgb((byte)(totalval - brush.Color.R),
                                                                    (byte)(totalval - brush.Color.G),
                                                                    (byte)(totalval - brush.Color.B)));
            }
        }
        /// <summary>
        /// Restores the link's colour from its parent text block, which keeps the original brush
        /// from SetReferURL.
        /// </summary>
        private static void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            TextBlock refTB = link.Parent as TextBlock;
            if (link != null && refTB != null)
            {
                link.Foreground = refTB.Foreground;
            }
        }

        /// <summary>
        /// シーク位置のサムネイル用リスト及びタスクの終了と消去を行う
        /// </summary>
        private void SeekViewClear()
        {
            // The list and SeekView are cleared only when the list had items. An unfinished build
            // is cancelled and a fresh token source prepared.
            if (seekviewList != null && seekviewList.Count > 0)
            {
                seekviewList.Clear();
                seekviewList = null;
                SeekView = null;
            }
            if (seekviewTask != null && !seekviewTask.IsCompleted)
            {
                seekviewCancel.Cancel();
                seekviewCancel = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// シーク位置サムネイル用のビットマップ生成を行う
        /// </summary>
        /// <param name="duration">再生時間</param>
        private void SeekViewCreating(double duration)
        {
            // Builds preview thumbnails for the current recording block on the thread pool. The
            // count follows the duration in milliseconds, and none are built at or below
            // TBP_SEEK_SHORTTIME.
            SeekViewClear();

            if (duration <= SettingData.TBP_SEEK_SHORTTIME)
            {
                // 5秒未満
                seekPrevMax = SettingData.TBP_SEEK_NONE;
                return;
            }
            if (duration <= SettingData.TBP_SEEK_MIDDLETIME)
            {
                // 5分未満
                seekPrevMax = SettingData.TBP_SEEK_SHORT;
            }
            else if (duration <= SettingData.TBP_SEEK_LONGTIME)
            {
                // 30分未満
                seekPrevMax = SettingData.TBP_SEEK_MIDDLE;
            }
            else
            {
                // それ以上
                seekPrevMax = SettingData.TBP_SEEK_LONG;
            }

            // The worker takes the block and frame count of this call; the UI thread may change both.
            int plynum = tbp_Plynum;
            int max = seekPrevMax;
            // Token of this build's source. A later SeekViewClear cancels that source and creates
            // another, so only this build sees the cancellation.
            CancellationToken token = seekviewCancel.Token;
            // Passing the token means that a build cancelled before it starts never runs.
            seekviewTask = Task.Run(new Func<List<BitmapSource>>(() =>
            {
                try
                {
                    // 指定フレーム数のリストを作成
                    List<BitmapSource> itemlist = new List<BitmapSource>(max);

                    // 背景画像の解像度を基準にコマの大きさを120x90で決定する
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // The block's background stream is read from tb_File on the worker thread.
                    // Freeze lets the decoded image be used from other threads.
                    bitmap.StreamSource = tb_File.GetBackgroundResource(plynum);
                    bitmap.EndInit();
                    bitmap.Freeze();

                    // 描画データを読み込むための配列
                    IList<PenMoveDataFrame> drawResources = tb_File.GetDrawingResource(plynum);
                    int numPoints = drawResources.Count;
                    TBCDrawer tbsvDrawer = new TBCDrawer(drawResources,
                                                                             new Drawing.Size(
                                                                                      bitmap.PixelWidth, bitmap.PixelHeight
                                                                                              ));

                    // Integer division: 1000 drawing frames and 12 thumbnails give 83 frames per
                    // thumbnail, and the last 4 frames are not drawn. Fewer frames than thumbnails
                    // gives an interval of 0 and empty slices.
                    int interval = numPoints / max;

                    // Scale that fits the background into 120 by 90 while keeping its shape. A
                    // 1280 by 720 image at 96 DPI gives max(10.67, 8) = 10.67 and thumbnails of
                    // 120 by 67 pixels.
                    double ratio = Math.Max(bitmap.PixelWidth / 120d, bitmap.PixelHeight / 90d);
                    Rect scaleRect = new Rect(0, 0, bitmap.Width / ratio, bitmap.Height / ratio);

                    // One bitmap serves every slice. This loop never clears it, and each thumbnail
                    // is taken right after its slice has been drawn into it.
                    DrawableBitmap drawTemp = new DrawableBitmap(bitmap.PixelWidth,
                                                                 bitmap.PixelHeight,
                                                                 TBCDrawer.DPI_DEFAULT, false);
                    for (int i = 0; i < max; i++)
                    {
                        RenderTargetBitmap RTBmp = new RenderTargetBitmap((int)scaleRect.Width,
                                                                          (int)scaleRect.Height,
                                                                          TBCDrawer.DPI_DEFAULT, TBCDrawer.DPI_DEFAULT, PixelFormats.Pbgra32);
                        // Slice i covers frames from i times interval up to (i + 1) times
                        // interval. The aux and pen layers are not drawn for thumbnails.
                        int rangeStart = i * interval;
                        int rangeEnd = rangeStart + interval;
                        tbsvDrawer.DrawRange(drawTemp, null, null, rangeStart, rangeEnd);
                        // ビットマップにシークプレビューを結合する
                        DrawingVisual drawingVisual = new DrawingVisual();
                        // The background and the drawing are drawn into the same scaled rectangle,
                        // then rendered and frozen so the UI thread can use the result.
                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            drawingContext.DrawImage(bitmap, scaleRect);
                            drawingContext.DrawImage(drawTemp.DrawingBitmap, scaleRect);
                        }
                        RTBmp.Render(drawingVisual);
                        RTBmp.Freeze();
                        itemlist.Add(RTBmp);
                    }
                    drawTemp.Dispose();
                    return itemlist;
                }
                catch (Exception ex)
                {
                    // Any failure yields a null list, which SeekSlider_ToolPopup treats as no
                    // thumbnails.
                    Console.WriteLine(ex);
                    return null;
                }
            }), token).ContinueWith(tr =>
            {
                // A build cancelled by a later block or file leaves that one's list alone.
                if (tr.IsCompleted && !token.IsCancellationRequested)
                {
                    // IsCompleted is also true for a cancelled task, but the token then shows the
                    // request, so Result is never read from a cancelled build.
                    seekviewList = tr.Result;
                }
            }, uiScheduler);
        }

        #endregion "ファイル読込メソッド"

        #endregion

        #region 再生メソッド

        /// <summary>
        /// 再生開始時の処理
        /// </summary>
        /// <param name="blockNum"></param>
        /// <returns></returns>
        private bool VelmeRaPlayBegin(int blockNum)
        {
            // The order matters. IsWaiting starts the watchdog, TBPState None makes PlayStart
            // begin playback through PlayPause, and the background comes before SetHandDraw
            // because the layers are sized from BackSize.
            IsWaiting = true;
            TBPState = PlaybackState.None;
            tbp_Plynum = blockNum;

            SetBackImage(blockNum);
            SetOperation(blockNum);
            // The thumbnail hover state is reset, so the new block's list is used from its first
            // hover.
            seekPrevNum = string.Empty;
            seekPrevMax = SettingData.TBP_SEEK_NONE;
            // The audio opens asynchronously. Its opened handler fills the seek bar and calls
            // PlayStart, which clears IsWaiting.
            SetPlaySound(blockNum);
            SetHandDraw(blockNum);

            LinkName = string.Empty;
            LinkAddress = string.Empty;
            handdrawTimer.Start();
            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    // Example: block index 2 of 12 is shown as "[03/12]".
                    BlockCounter = string.Format("[{0:D2}/{1:D2}]", blockNum + 1, tb_File.BlockCount);
                    break;

                case PlayType.TBC:
                    BlockCounter = string.Format("[{0:D2}/{1:D2}]", blockNum + 1, tbcFReader.BlockCount);
                    break;
            }
            // With the BGFit setting on, the window is sized to the new background. Always returns
            // true.
            if (viewFit)
            {
                WindowFittingBackImage();
            }
            return true;
        }

        /// <summary>
        /// 指定ブロック番号に移動する処理
        /// </summary>
        /// <param name="blockNum"></param>
        /// <returns></returns>
        private bool VelmeRaPlayChange(int blockNum)
        {
            #region 初期確認、待機状態変更
            // Accepts numbers from 0 up to the block count. The count itself means "past the last
            // block" and leads to the loop or end branch below.
            int blockCount = 0;
            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    blockCount = tb_File.BlockCount;
                    break;

                case PlayType.TBC:
                    blockCount = tbcFReader.BlockCount;
                    break;
            }
            if (!(blockNum >= 0 && blockNum <= blockCount))
            {
                return false;
            }
            // Asking for the current block does nothing and returns false. The loop branch works
            // because tbp_Plynum already holds the block count when it asks for 0, so that jump is
            // not refused.
            if (blockNum == tbp_Plynum)
            {
                // 同一番号の場合は走らせない
                return false;
            }

            IsWaiting = true;
            // The new number is stored before loading, so the media handlers that run afterwards
            // read the block being loaded.
            tbp_Plynum = blockNum;
            #endregion
            #region 描画要素のリセット
            // 読み込みファイルを含む各種クラスの初期化
            if (tbp_ActRTBmp != null)
            {
                // Existing drawing is wiped at once, so the old block's strokes do not show over
                // the new background.
                tbp_ActRTBmp.Clear();
            }
            if (tbp_AuxRTBmp != null)
            {
                tbp_AuxRTBmp.Clear();
            }
            if (tbp_PenRTBmp != null)
            {
                tbp_PenRTBmp.Clear();
            }

            SetBackImage(blockNum);

            // バインディングより前に強制ガベージコレクションを行っておく
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            seekPrevNum = string.Empty;
            seekPrevMax = SettingData.TBP_SEEK_NONE;

            #region 補助ボタンの制御

            LinkName = string.Empty;
            LinkAddress = string.Empty;
            if (AnswerCollection.Count > 0)
            {
                AnswerCollection.Clear();
            }

            #endregion

            #endregion

            // For a real block, this loads the control data, audio and drawing, restarts the
            // drawing timer if the end of content stopped it, and updates the counter. PlayStart
            // clears IsWaiting later.
            if (blockNum < blockCount)
            {
                #region ブロック情報がある場合の処理
                SetOperation(blockNum);

                if (URLVisible == Visibility.Visible)
                {
                    URLVisible = Visibility.Hidden;
                }

                SetPlaySound(blockNum);
                SetHandDraw(blockNum);

                // ガベージコレクションを最後に行っておく
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                if (!handdrawTimer.IsEnabled)
                {
                    handdrawTimer.Start();
                }

                switch (tbpPlayType)
                {
                    case PlayType.TBO:
                        BlockCounter = string.Format("[{0:D2}/{1:D2}]", blockNum + 1, tb_File.BlockCount);
                        break;

                    case PlayType.TBC:
                        BlockCounter = string.Format("[{0:D2}/{1:D2}]", blockNum + 1, tbcFReader.BlockCount);
                        break;
                }
                #endregion // ブロック情報がある場合の処理
            }
            else if (LoopONOFF)
            {
                #region ループ再生で最初のブロックから始める処理

                // Loop playback past the last block restarts at block 0 through a recursive call.
                VelmeRaPlayChange(0);

                #endregion // ループ再生で最初のブロックから始める処理
            }
            else
            {
                #region ブロック情報がない場合の処理

                // Past the last block without loop: drawing, the drawing timer, the audio and the
                // seek display are stopped and reset, and the referenced links may be shown.
                // IsWaiting is cleared here because no media will open, and TBPState is left
                // unchanged.
                DrawCleanup();
                handdrawTimer.Stop();
                if (win8Later)
                {
                    tbp_MFPlayer.CloseMedia();
                }
                else
                {
                    tbp_Audio.Close();
                }
                audiotickTimer.Stop();

                CurrentTime = string.Empty;
                DurationTime = string.Empty;
                // No drag is active here, so this only moves the slider back to the start.
                SeekValue = 0d;
                SeekMaximum = 10000d;
                BlockCounter = string.Empty;

                if (tbpPlayType == PlayType.TBO)
                {
                    // Only recordings can show the referenced-link grid at the end.
                    if (tb_File.IsReferURL)
                    {
                        URLVisible = Visibility.Visible;
                    }
                }

                IsWaiting = false;

                #endregion // ブロック情報がない場合の処理
            }

            return true;
        }

        /// <summary>
        /// 背景画像のセットアップ
        /// </summary>
        /// <returns></returns>
        private bool SetBackImage(int blockNum)
        {
            // Loads the block's background. Recordings and still images are decoded from a stream,
            // and content backgrounds with a video extension are written to a temporary file and
            // played through BackgroundMedia. Always returns true.
            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    Stream bgres = tb_File.GetBackgroundResource(blockNum);
                    BackImage = ImageExchanger.GetImageFileIgnoreDPI(bgres);
                    // The stream is disposed as soon as the image has been built from it.
                    bgres.Dispose();
                    bgres = null;
                    DisplaySize = Size.Empty;

                    // A recording block never has video, so any video left from an earlier block
                    // is closed and its file removed.
                    ClearMediaPlayer();
                    break;

                case PlayType.TBC:
                    ResourceName resourceName = tbcFReader.GetResourceName(blockNum);
                    bool isVideo = false;
                    string backExt = string.Empty;
                    if (!string.IsNullOrEmpty(resourceName.Background))
                    {
                        // The background's extension is lower-cased and looked up in
                        // VIDEO_EXTENSIONS. A block with no background name counts as a still
                        // image.
                        backExt = Path.GetExtension(resourceName.Background).ToLower();
                        isVideo = tbpCommon.VIDEO_EXTENSIONS.Contains(backExt);
                    }
                    Size dispSize = tbcFReader.GetDisplaySize(blockNum);

                    if (isVideo)
                    {
                        #region 背景動画の場合

                        ClearMediaPlayer();

                        // 動画などの連続データの場合
                        string tempName = Path.ChangeExtension(Path.GetRandomFileName(), backExt);
                        string tempPath = Path.Combine(Path.GetTempPath(), tempName);
                        File.WriteAllBytes(tempPath, tbcFReader.GetBackgroundData(blockNum));
                        BackgroundMedia.Source = new Uri(tempPath);

                        DisplaySize = Size.Empty;
                        float dpi = TBCDrawer.DPI_DEFAULT;
                        // Without a display size, BackImage is null and BackSize empty, so
                        // SetHandDraw makes no layers and BackgroundMedia_MediaOpened later
                        // creates them at the video's natural size. With a display size, an empty
                        // bitmap of that size sets BackSize for the layers.
                        if (dispSize.IsEmpty)
                        {
                            BackImage = null;
                            BackSize = Drawing.Size.Empty;
                        }
                        else
                        {
                            BackImage = new WriteableBitmap((int)dispSize.Width, (int)dispSize.Height,
                                                            dpi, dpi, PixelFormats.Bgra32, null);
                        }

                        // isMediaWait makes whichever of the video and audio opened handlers runs
                        // first only clear the flag. PlayStart then runs when the second one
                        // opens, and both tracks start together.
                        isMediaWait = true;
                        // Play starts opening the video, and BackgroundMedia_MediaOpened pauses it
                        // again after 100 ms.
                        BackgroundMedia.Play();

                        #endregion  // 背景動画の場合
                    }
                    else
                    {
                        // 動画を含まないファイルの場合
                        Stream background = tbcFReader.GetBackgroundResource(blockNum);
                        BackImage = ImageExchanger.GetImageFileIgnoreDPI(background);
                        background.Dispose();
                        background = null;
                        // BackImage is assigned first, so BackSize already holds the new image's
                        // size here. A 1024 by 768 image with a display size of 800 by 600 sets
                        // DisplaySize, while one of 1024 by 768 leaves it empty.
                        if (dispSize.IsEmpty ||
                            (dispSize.Width == BackSize.Width && dispSize.Height == BackSize.Height))
                        {
                            DisplaySize = Size.Empty;
                        }
                        else
                        {
                            DisplaySize = dispSize;
                        }

                        ClearMediaPlayer();
                    }

                    break;
            }
            return true;
        }

        /// <summary>
        /// Closes the background video and deletes its temporary file, and does nothing when no
        /// video is set. Errors while deleting are ignored.
        /// </summary>
        private void ClearMediaPlayer()
        {
            if (BackgroundMedia.Source == null)
            {
                return;
            }
            // 前回の背景動画の一時ファイルを消去する
            string deleteTarget = BackgroundMedia.Source.LocalPath;
            BackgroundMedia.Close();
            BackgroundMedia.Source = null;
            try
            {
                if (File.Exists(deleteTarget))
                {
                    File.Delete(deleteTarget);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 教材コンテンツの制御情報を用意する
        /// </summary>
        /// <param name="blockNum"></param>
        /// <returns></returns>
        private bool SetOperation(int blockNum)
        {
            // Builds a TBCOperator only for content blocks whose show time is 0 or less and that
            // carry control data. Recordings and all other blocks get none, and other methods test
            // it for null.
            if (tbcOperator != null)
            {
                tbcOperator = null;
            }
            switch (tbpPlayType)
            {
                case PlayType.TBC:
                    if (tbcFReader.GetShowTime(blockNum) <= 0)
                    {
                        IList<BackControlDataFrame> controls = tbcFReader.GetControlResource(blockNum);
                        if (controls != null)
                        {
                            tbcOperator = new TBCOperator(controls);
                            // Blocks with video get their operator prepared once the video opens,
                            // in BackgroundMedia_MediaOpened.
                            if (!BackgroundMedia.HasVideo)
                            {
                                // 動画も含めてマウスポインタのコントロールはTBCOperatorに実装してあるので
                                // 動画でない場合はスクロールバーのコントロールのみを行う
                                tbcOperator.PreOperation(BackScroller, BackgroundMedia);
                            }
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// 音声データの準備
        /// </summary>
        /// <returns></returns>
        private bool SetPlaySound(int blockNum)
        {
            // Releases the previous block's audio. On the pre-Windows 8 path, its file is deleted
            // after closing.
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio)
                {
                    tbp_MFPlayer.CloseMedia();
                }
            }
            else
            {
                if (tbp_Audio.Source != null)
                {
                    // 前回再生時に作った一時音声ファイルがある場合は削除する
                    string deleteTarget = tbp_Audio.Source.LocalPath;
                    tbp_Audio.Close();
                    try
                    {
                        if (File.Exists(deleteTarget))
                        {
                            File.Delete(deleteTarget);
                        }
                    }
                    catch (Exception) { }
                }
            }
            // Ticking stops until the new audio reports that it has opened.
            audiotickTimer.Stop();

            // Mute and volume come from the stored properties, so they carry over from block to
            // block. The video gets them only when it already reports video.
            double playVol = PlayVolume / 100d;
            if (win8Later)
            {
                tbp_MFPlayer.IsMute = MuteONOFF;
                tbp_MFPlayer.Volume = playVol;
            }
            else
            {
                tbp_Audio.IsMuted = MuteONOFF;
                tbp_Audio.Volume = playVol;
            }
            if (BackgroundMedia.HasVideo)
            {
                BackgroundMedia.IsMuted = MuteONOFF;
                BackgroundMedia.Volume = playVol;
            }

            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    if (win8Later)
                    {
                        // When the block has no audio name, a fixed name is passed along with the
                        // stream.
                        string audioName = tb_File.GetResourceName(blockNum).Audio;
                        if (string.IsNullOrEmpty(audioName))
                        {
                            audioName = "tbo.mp3";
                        }
                        tbp_MFPlayer.LoadMedia(tb_File.GetAudioResource(blockNum), audioName);
                    }
                    else
                    {
                        // The older player opens the path supplied by GetSoundPathResource, which
                        // Cleanup and SetPlaySound later delete.
                        tbp_Audio.Open(new Uri(tb_File.GetSoundPathResource(blockNum)));
                    }
                    break;

                case PlayType.TBC:
                    if (win8Later)
                    {
                        ResourceName rsName = tbcFReader.GetResourceName(blockNum);
                        string audioName = rsName.Audio;
                        if (string.IsNullOrEmpty(audioName))
                        {
                            audioName = "tbc.mp3";
                        }
                        tbp_MFPlayer.LoadMedia(tbcFReader.GetAudioResource(blockNum), audioName);
                    }
                    else
                    {
                        // Content audio is written to a randomly named temporary file that carries
                        // the original extension in lower case, and opened from there.
                        string tempName = Path.GetRandomFileName();
                        ResourceName rsName = tbcFReader.GetResourceName(blockNum);
                        tempName = Path.ChangeExtension(tempName, Path.GetExtension(rsName.Audio).ToLower());
                        string tempPath = Path.Combine(Path.GetTempPath(), tempName);
                        File.WriteAllBytes(tempPath, tbcFReader.GetAudioData(blockNum));
                        tbp_Audio.Open(new Uri(tempPath));
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// 描画用クラスの実体の初期化
        /// </summary>
        /// <param name="blockNum"></param>
        /// <returns></returns>
        private bool SetHandDraw(int blockNum)
        {
            // 背景OFFで描画がない他のブロックに進んだとき描画レイヤーが表示され続けるのを避ける
            System.Drawing.Size dwSize = BackSize;
            // Recording blocks always get a new TBCDrawer sized from BackSize. Content blocks get
            // one only when drawing data exists; otherwise tbcDrawer stays null and the drawing
            // tick skips it.
            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    if (tb_Draw == null)
                    {
                        tb_Draw = new TBCDrawer(tb_File.GetDrawingResource(blockNum), dwSize);
                    }
                    else
                    {
                        tb_Draw = new TBCDrawer(tb_File.GetDrawingResource(blockNum), dwSize);
                    }
                    break;

                case PlayType.TBC:
                    if (tbcDrawer != null)
                    {
                        tbcDrawer = null;
                    }
                    IList<PenMoveDataFrame> dFrames = tbcFReader.GetDrawingResource(blockNum);
                    if (dFrames != null)
                    {
                        tbcDrawer = new TBCDrawer(dFrames, dwSize);
                    }
                    break;
            }
            // The replay window restarts at 0 ms for the new block.
            tbp_DwStart = 0;
            tbp_DwEnd = 0;
            // The old layers are disposed, and new ones are made only for a non-empty BackSize.
            DrawCleanup();
            if (!dwSize.IsEmpty)
            {
                DrawSetup(dwSize);
            }
            return true;
        }
        /// <summary>
        /// Creates the three same-size layers at DPI_DEFAULT and publishes their bitmaps to the
        /// bindings.
        /// </summary>
        private void DrawSetup(System.Drawing.Size dwsize)
        {
            tbp_ActRTBmp = new DrawableBitmap(dwsize.Width, dwsize.Height, TBCDrawer.DPI_DEFAULT, false);
            tbp_PenRTBmp = new DrawableBitmap(dwsize.Width, dwsize.Height, TBCDrawer.DPI_DEFAULT, false);
            tbp_AuxRTBmp = new DrawableBitmap(dwsize.Width, dwsize.Height, TBCDrawer.DPI_DEFAULT, false);
            DrawImage = tbp_ActRTBmp.DrawingBitmap;
            AuxImage = tbp_AuxRTBmp.DrawingBitmap;
            PenImage = tbp_PenRTBmp.DrawingBitmap;
        }

        /// <summary>
        /// 10msごとに、前回取得時刻から現在再生位置までの座標群を取得し、描画を行う
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handdrawTimer_Tick(object sender, EventArgs e)
        {
            // Each tick reads the audio position in whole milliseconds and replays the drawing
            // from the last position drawn up to it.
            if (win8Later)
            {
                tbp_DwEnd = (int)Math.Floor(tbp_MFPlayer.Position.TotalMilliseconds);
            }
            else
            {
                tbp_DwEnd = (int)Math.Floor(tbp_Audio.Position.TotalMilliseconds);
            }

            // 再生繰り返し時点または操作開始時点からの座標を取得
            if (Math.Abs(tbp_DwStart - tbp_DwEnd) < 10 ||
                (TBPState == PlaybackState.Play && tbp_DwEnd < 10))
            {
            }
            else
            {
                try
                {
                    Console.WriteLine("Dw st {0} - ed {1}", tbp_DwStart, tbp_DwEnd);
                    // Recordings always draw. Content blocks draw only when they have a drawer,
                    // and their operator also receives the end position and the drag flag.
                    switch (tbpPlayType)
                    {
                        case PlayType.TBO:
                            tb_Draw.DrawRangeMilli(tbp_ActRTBmp, tbp_AuxRTBmp, tbp_PenRTBmp,
                                                 tbp_DwStart, tbp_DwEnd);
                            break;

                        case PlayType.TBC:
                            if (tbcDrawer != null)
                            {
                                tbcDrawer.DrawRangeMilli(tbp_ActRTBmp, tbp_AuxRTBmp, tbp_PenRTBmp,
                                                         tbp_DwStart, tbp_DwEnd);
                            }
                            if (tbcOperator != null)
                            {
                                tbcOperator.OperationRangeMilli(BackScroller, BackgroundMedia, tbp_DwEnd, tbp_Seek);
                            }
                            break;
                        case PlayType.NONE:
                            break;
                    }
                }
                catch (TBCDrawException ex)
                {
                    // TBCDrawException passes on to the dispatcher. Any other exception is
                    // dropped, so one bad range does not stop the timer.
                    throw ex;
                }
                catch (Exception) { }
                // Example: a start of 1200 and a position of 1215 draw 1200 to 1215 ms, and the
                // next tick starts at 1215. The start advances even when drawing failed.
                tbp_DwStart = tbp_DwEnd;
            }
        }

        #endregion  // 再生メソッド

        #region 表示メソッド

        /// <summary>
        /// ウインドウサイズを背景画像に合わせる
        /// </summary>
        private void WindowFittingBackImage()
        {
            // WidthAndHeight lets the window take its content's size, with imgFit set only around
            // that first assignment; Manual then hands sizing back to the user.
            imgFit = true;
            PlayerSizeType = SizeToContent.WidthAndHeight;
            imgFit = false;
            PlayerSizeType = SizeToContent.Manual;
        }

        /// <summary>
        /// キャプチャを行う領域のサイズを指定する
        /// </summary>
        /// <param name="caprect"></param>
        public void CaptureArea(Rect caprect)
        {
            // Stored for ScreenCapture, for the selection limits in the capture path handlers, and
            // for window_SizeChanged.
            capArea = caprect;
        }

        /// <summary>
        /// プロパティ表示用のファイル読込クラスを取得する
        /// </summary>
        /// <param name="hwnd"></param>
        public object FileProperty(HwndSource hwnd)
        {
            // Returns the reader for the property window: the recording reader first, then the
            // content reader, or null when neither holds a file path.
            if (tb_File != null && !string.IsNullOrEmpty(tb_File.FilePath))
            {
                return tb_File;
            }
            if (tbcFReader != null && !string.IsNullOrEmpty(tbcFReader.FilePath))
            {
                return tbcFReader;
            }
            return null;
        }

        /// <summary>
        /// メニューやコントロールやステータスの表示状態を切り替える
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool BarIsChecked(string type)
        {
            // "seek" and "control" both switch the control bar. An unknown type changes nothing
            // and returns false.
            switch (type)
            {
                case "menu":
                    if (MenuBarChecked)
                    {
                        MenuVisible = Visibility.Visible;
                    }
                    else
                    {
                        MenuVisible = Visibility.Collapsed;
                    }
                    break;

                case "seek":
                case "control":
                    if (ControlChecked)
                    {
                        ControlVisible = Visibility.Visible;
                    }
                    else
                    {
                        ControlVisible = Visibility.Collapsed;
                    }
                    break;

                case "status":
                    if (StatusBarChecked)
                    {
                        StatusVisible = Visibility.Visible;
                    }
                    else
                    {
                        StatusVisible = Visibility.Collapsed;
                    }
                    break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 全画面表示モードの切り替え
        /// </summary>
        /// <returns></returns>
        public bool FullScreen()
        {
            // Toggles full screen; WindowStyle.None is both the result and the test.
            if (PlayerStyle == WindowStyle.None)
            {
                PlayerFront = false;
                PlayerStyle = WindowStyle.SingleBorderWindow;
                ImageRowSpan = 1;
                PlayerState = keepplayerState;
                StatusVisible = keepstatusBar;
                ControlVisible = keepcontrolBox;
                MenuVisible = keepmenuBar;
                MenuBarEnabled = true;
            }
            else
            {
                // Entering saves the bars and window state and hides the bars, the control bar as
                // Hidden so that it keeps its layout space. It then disables the menu, sets
                // PlayerFront, removes the border and maximizes the window.
                keepmenuBar = MenuVisible;
                keepcontrolBox = ControlVisible;
                keepstatusBar = StatusVisible;
                keepplayerState = PlayerState;
                ImageRowSpan = 2;
                MenuVisible = Visibility.Collapsed;
                ControlVisible = Visibility.Hidden;
                StatusVisible = Visibility.Collapsed;
                MenuBarEnabled = false;

                PlayerFront = true;
                PlayerStyle = WindowStyle.None;
                PlayerState = WindowState.Maximized;
            }
            return true;
        }
        /// <summary>
        /// In full screen, the control bar shows while the pointer is over it and hides again on
        /// leave. In a window these handlers do nothing.
        /// </summary>
        public void PlayerControl_MouseEnter(object sender)
        {
            if (PlayerStyle == WindowStyle.None)
            {
                ControlVisible = Visibility.Visible;
            }
        }
        public void PlayerControl_MouseLeave(object sender)
        {
            if (PlayerStyle == WindowStyle.None)
            {
                ControlVisible = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 再生を開始する際に、再生位置を制御する
        /// </summary>
        private void PlayStart()
        {
            // Starts a freshly loaded block in the current state. Play resumes the new media,
            // Pause and Stop apply to it, and None, which VelmeRaPlayBegin sets, goes through
            // PlayPause so the icon and state switch to Play.
            IsWaiting = false;
            switch (TBPState)
            {
                case PlaybackState.Play:
                    SetPlaying();
                    break;

                case PlaybackState.Pause:
                    SetPause();
                    break;

                case PlaybackState.Stop:
                    SetStop();
                    break;

                case PlaybackState.None:
                    PlayPause();
                    break;
            }
            // The stored speed is applied to the newly opened media every time.
            SetSpeedRate(PlaySpeed);
        }

        private void MFPlayer_MediaOpened(object sender, EventArgs e)
        {
            // Fills the time display and seek range from the new audio's duration. Recording
            // blocks get thumbnails, while content blocks clear them and may pick up link data.
            TimeSpan duration = tbp_MFPlayer.Duration;
            CurrentTime = "00:00:00";
            DurationTime = duration.ToString("hh\\:mm\\:ss");
            SeekValue = 0d;
            SeekMaximum = duration.TotalMilliseconds;
            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    SeekViewCreating(SeekMaximum);
                    break;

                case PlayType.TBC:
                    SeekViewClear();
                    BlockCategory category = tbcFReader.GetBlockCategory(tbp_Plynum);
                    // Categories are flags tested bit by bit, so a block can be a Link and carry
                    // other categories as well.
                    if (category != BlockCategory.None && (category & BlockCategory.Link) == BlockCategory.Link)
                    {
                        Tuple<string, string> wldata = tbcFReader.GetLinkData(tbp_Plynum);
                        LinkName = wldata.Item1;
                        LinkAddress = wldata.Item2;
                    }
                    break;
            }
            // Second half of the isMediaWait handshake: when video is also loading, the first of
            // the opened handlers only clears the flag.
            if (isMediaWait)
            {
                isMediaWait = false;
            }
            else
            {
                PlayStart();
            }
            // Seek-bar updates begin only once the audio is open.
            audiotickTimer.Start();
        }
        private void MFPlayer_MediaFailed(object sender, GartaNix.ViewModels.FailedEventArgs e)
        {
            IsWaiting = false;
            // ToString("X") writes a negative code as its 32-bit two's-complement hex digits. One
            // specific code picks the "dsounddevice" message, and every other code picks
            // "dsoundother".
            string errorStr = string.Format("0x{0}", e.ErrorCode.ToString("X"));
            switch (e.ErrorCode)
            {
                case -1072875782: // 0xC00D36FA
                    tbpMessage.ShowError(Application.Current.TryFindResource("dsounddevice") as string, errorStr);
                    break;

                default:
                    tbpMessage.ShowError(Application.Current.TryFindResource("dsoundother") as string, errorStr);
                    break;
            }

            // After the message, the main window is closed.
            CloseAction();
        }
        private void MFPlayer_MediaEnded(object sender, EventArgs e)
        {
            #region 再生終了後判定
            // Decides what follows a finished block: pause blocks stop here, test blocks show
            // their answer areas, and otherwise playback advances or loops.
            int blockCount = 0;
            int nextBlockNum;

            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    if (tb_File.CheckPauseBlock(tbp_Plynum))
                    {
                        SetPause();
                        return;
                    }

                    blockCount = tb_File.BlockCount;
                    break;

                case PlayType.TBC:
                    BlockCategory category = tbcFReader.GetBlockCategory(tbp_Plynum);
                    // Test is checked before Pause, so a block with both flags shows its answer
                    // areas. TBPState is not changed while the media is paused here.
                    if (category != BlockCategory.None && (category & BlockCategory.Test) == BlockCategory.Test)
                    {
                        SetPause();
                        // The two lists run in parallel: rectangle i goes with number list i and
                        // becomes one AnswersRect.
                        Tuple<IList<Rect>, IList<IList<int>>> ansAreas = tbcFReader.GetAnswerData(tbp_Plynum);
                        IList<Rect> rectList = ansAreas.Item1;
                        IList<IList<int>> numList = ansAreas.Item2;
                        for (int i = 0; i < rectList.Count; i++)
                        {
                            AnswerCollection.Add(new AnswersRect(rectList[i], numList[i]));
                        }
                        return;
                    }
                    if (category != BlockCategory.None && (category & BlockCategory.Pause) == BlockCategory.Pause)
                    {
                        SetPause();
                        return;
                    }
                    blockCount = tbcFReader.BlockCount;
                    break;
            }

            // Already past the last block, so there is nothing to do.
            if (tbp_Plynum >= blockCount)
            {
                return;
            }
            nextBlockNum = tbp_Plynum + 1;
            // Example with 5 blocks: finishing block 4 gives 5, the count. With loop on, playback
            // returns to the top; otherwise NextBlock moves to 5 and the end-of-content branch
            // runs.
            if (LoopONOFF && nextBlockNum == blockCount)
            {
                // With a single block, a jump to 0 would be refused as the same number, so the
                // block is rewound in place. The video is paused and then prepared by the operator
                // or stopped, the audio goes back to zero, and PlayStart resumes.
                if (tbp_Plynum > 0)
                {
                    TopBlock();
                }
                else
                {
                    if (BackgroundMedia.HasVideo)
                    {
                        BackgroundMedia.Pause();
                        if (tbcOperator != null)
                        {
                            tbcOperator.PreOperation(BackScroller, BackgroundMedia);
                        }
                        else
                        {
                            BackgroundMedia.Stop();
                        }
                    }
                    tbp_MFPlayer.Position = TimeSpan.Zero;
                    PlayStart();
                }
            }
            else
            {
                NextBlock();
            }
            #endregion
        }

        /// <summary>
        /// Pre-Windows 8 counterpart of MFPlayer_MediaOpened. A source without a known duration
        /// clears the wait and stops here, without starting playback or the tick timer.
        /// </summary>
        private void tbp_Audio_MediaOpened(object sender, EventArgs e)
        {
            MediaPlayer player = sender as MediaPlayer;
            CurrentTime = "00:00:00";
            if (!player.NaturalDuration.HasTimeSpan)
            {
                IsWaiting = false;
                return;
            }
            DurationTime = player.NaturalDuration.TimeSpan.ToString("hh\\:mm\\:ss");
            SeekValue = 0d;
            SeekMaximum = player.NaturalDuration.TimeSpan.TotalMilliseconds;
            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    SeekViewCreating(SeekMaximum);
                    break;

                case PlayType.TBC:
                    SeekViewClear();
                    BlockCategory category = tbcFReader.GetBlockCategory(tbp_Plynum);
                    if (category != BlockCategory.None && (category & BlockCategory.Link) == BlockCategory.Link)
                    {
                        Tuple<string, string> wldata = tbcFReader.GetLinkData(tbp_Plynum);
                        LinkName = wldata.Item1;
                        LinkAddress = wldata.Item2;
                    }
                    break;
            }
            if (isMediaWait)
            {
                isMediaWait = false;
            }
            else
            {
                PlayStart();
            }
            audiotickTimer.Start();
        }
        /// <summary>
        /// Pre-Windows 8 counterpart of MFPlayer_MediaFailed; it reads the code from the
        /// COMException at the root of the error.
        /// </summary>
        private void tbp_Audio_MediaFailed(object sender, ExceptionEventArgs e)
        {
            IsWaiting = false;
            var comEx = e.ErrorException.GetBaseException() as COMException;
            string errorStr = string.Format("0x{0}", comEx.ErrorCode.ToString("X"));
            switch (comEx.ErrorCode)
            {
                case -1072885318: // 0xC00D11BA
                    tbpMessage.ShowError(Application.Current.TryFindResource("dsounddevice") as string, errorStr);
                    break;

                default:
                    tbpMessage.ShowError(Application.Current.TryFindResource("dsoundother") as string, errorStr);
                    break;
            }

            CloseAction();
        }
        /// <summary>
        /// Pre-Windows 8 counterpart of MFPlayer_MediaEnded. The single-block rewind seeks the
        /// MediaPlayer that raised the event.
        /// </summary>
        private void tbp_Audio_MediaEnded(object sender, EventArgs e)
        {
            #region 再生終了後判定
            MediaPlayer player = sender as MediaPlayer;
            int blockCount = 0;
            int nextBlockNum;

            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    if (tb_File.CheckPauseBlock(tbp_Plynum))
                    {
                        // ポーズブロックの場合は一時停止する
                        SetPause();
                        return;
                    }

                    blockCount = tb_File.BlockCount;
                    break;

                case PlayType.TBC:
                    BlockCategory category = tbcFReader.GetBlockCategory(tbp_Plynum);
                    if (category != BlockCategory.None && (category & BlockCategory.Test) == BlockCategory.Test)
                    {
                        // 解答ブロックの場合は一時停止し、解答の配置情報を表示する
                        SetPause();
                        Tuple<IList<Rect>, IList<IList<int>>> ansAreas = tbcFReader.GetAnswerData(tbp_Plynum);
                        IList<Rect> rectList = ansAreas.Item1;
                        IList<IList<int>> numList = ansAreas.Item2;
                        for (int i = 0; i < rectList.Count; i++)
                        {
                            AnswerCollection.Add(new AnswersRect(rectList[i], numList[i]));
                        }
                        return;
                    }
                    if (category != BlockCategory.None && (category & BlockCategory.Pause) == BlockCategory.Pause)
                    {
                        // ポーズブロックの場合は一時停止する
                        SetPause();
                        return;
                    }
                    blockCount = tbcFReader.BlockCount;
                    break;
            }

            if (tbp_Plynum >= blockCount)
            {
                return;
            }
            nextBlockNum = tbp_Plynum + 1;
            if (LoopONOFF && nextBlockNum == blockCount)
            {
                if (tbp_Plynum > 0)
                {
                    TopBlock();
                }
                else
                {
                    if (BackgroundMedia.HasVideo)
                    {
                        BackgroundMedia.Pause();
                        if (tbcOperator != null)
                        {
                            tbcOperator.PreOperation(BackScroller, BackgroundMedia);
                        }
                        else
                        {
                            BackgroundMedia.Stop();
                        }
                    }
                    player.Position = TimeSpan.Zero;
                    PlayStart();
                }
            }
            else
            {
                NextBlock();
            }
            #endregion
        }

        private void BackgroundMedia_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Video opened. After 100 ms on a one-shot timer, the video is paused so it waits for
            // the audio and the operator prepares scroll and video state. Layers are created at
            // the video's natural size when none exist and the block's show time is 0.
            Console.WriteLine("Video Opened");

            MediaElement player = sender as MediaElement;

            DispatcherTimer dtimer = new DispatcherTimer();
            dtimer.Interval = TimeSpan.FromMilliseconds(100);
            dtimer.Tick += (p, o) =>
            {
                dtimer.Stop();
                player.Pause();
                if (tbcOperator != null)
                {
                    tbcOperator.PreOperation(BackScroller, BackgroundMedia);
                }
                // Blocks the UI thread for 16 ms before the layer check and the start.
                Thread.Sleep(16);
                if (tbcFReader != null)
                {
                    int showtime = tbcFReader.GetShowTime(tbp_Plynum);
                    // 描画レイヤーがない場合は動画のサイズにあわせる
                    if (DrawImage == null && showtime == 0)
                    {
                        Drawing.Size dwSize = new Drawing.Size(player.NaturalVideoWidth, player.NaturalVideoHeight);
                        DrawSetup(dwSize);
                    }
                }

                // Same handshake as in the audio handlers: whichever of the video and the audio
                // opens last calls PlayStart.
                if (isMediaWait)
                {
                    isMediaWait = false;
                }
                else
                {
                    PlayStart();
                }
            };
            dtimer.Start();
        }
        private void BackgroundMedia_MediaEnded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// A video failure clears the wait, shows the exception message with its HResult in
        /// hexadecimal, and closes the window.
        /// </summary>
        private void BackgroundMedia_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            IsWaiting = false;
            string errorStr = string.Format("0x{0}", e.ErrorException.HResult.ToString("X"));
            tbpMessage.ShowError(e.ErrorException.Message, errorStr);

            CloseAction();
        }

        #endregion  // 表示メソッド

        #region "再生状態を制御するメソッド"

        /// <summary>
        /// 再生・一時停止ボタンを押下したときの動作
        /// </summary>
        public void PlayPause()
        {
            // Ignored when no audio is loaded. Otherwise it toggles between Play and Pause through
            // TBPState, which drives the media, sets the icon to the next action, and shows a
            // 5-second status text.
            if (win8Later)
            {
                if (!tbp_MFPlayer.HasAudio)
                {
                    return;
                }
            }
            else
            {
                if (tbp_Audio.Source == null)
                {
                    return;
                }
            }
            switch (TBPState)
            {
                case PlaybackState.Play:
                    TBPState = PlaybackState.Pause;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        VelmeRaPlayer.Properties.Resources.tbp_play.Save(ms, Drawing.Imaging.ImageFormat.Png);
                        PlayPauseImage = new WriteableBitmap(BitmapFrame.Create(ms));
                    }
                    ProgressState = Application.Current.TryFindResource("mispause") as string;
                    break;

                // None, Pause and Stop all start playing.
                case PlaybackState.None:
                case PlaybackState.Pause:
                case PlaybackState.Stop:
                    TBPState = PlaybackState.Play;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        VelmeRaPlayer.Properties.Resources.tbp_pause.Save(ms, Drawing.Imaging.ImageFormat.Png);
                        PlayPauseImage = new WriteableBitmap(BitmapFrame.Create(ms));
                    }
                    ProgressState = Application.Current.TryFindResource("misplay") as string;
                    break;
            }
        }

        /// <summary>
        /// 一時停止を行う
        /// </summary>
        private void SetPause()
        {
            // Pauses audio and video without touching TBPState, so callers that pause only for a
            // while can continue with SetPlaying.
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio)
                {
                    tbp_MFPlayer.Pause();
                }
            }
            else
            {
                if (tbp_Audio.HasAudio)
                {
                    tbp_Audio.Pause();
                }
            }
            if (BackgroundMedia.HasVideo)
            {
                BackgroundMedia.Pause();
            }
        }

        /// <summary>
        /// 再生を行う
        /// </summary>
        private void SetPlaying()
        {
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio)
                {
                    tbp_MFPlayer.Play();
                }
            }
            else
            {
                if (tbp_Audio.HasAudio)
                {
                    tbp_Audio.Play();
                }
            }
            // Without video, only the audio plays. With a TBCOperator, the video returns to the
            // last state the control data set, so a video that the content paused or stopped stays
            // that way; without an operator, the video plays.
            if (!BackgroundMedia.HasVideo)
            {

            }
            else if (tbcOperator != null)
            {
                switch (tbcOperator.LastPlayState)
                {
                    case BCE_TYPE.VC_PLAY:
                        BackgroundMedia.Play();
                        break;
                    case BCE_TYPE.VC_PAUSE:
                        BackgroundMedia.Pause();
                        break;
                    case BCE_TYPE.VC_STOP:
                        BackgroundMedia.Stop();
                        break;
                    default:
                        BackgroundMedia.Play();
                        break;
                }
            }
            else
            {
                BackgroundMedia.Play();
            }
        }

        /// <summary>
        /// 停止を行う
        /// </summary>
        private void SetStop()
        {
            // Stops audio and video without touching TBPState.
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio)
                {
                    tbp_MFPlayer.Stop();
                }
            }
            else
            {
                if (tbp_Audio.HasAudio)
                {
                    tbp_Audio.Stop();
                }
            }
            if (BackgroundMedia.HasVideo)
            {
                BackgroundMedia.Stop();
            }
        }

        /// <summary>
        /// 停止ボタンを押下したときの動作
        /// </summary>
        public void Stop()
        {
            // Ignored with no audio or when already stopped. The icon goes back to play only when
            // coming from Play, since Pause already shows it.
            if (win8Later)
            {
                if (!tbp_MFPlayer.HasAudio || TBPState == PlaybackState.Stop)
                {
                    return;
                }
            }
            else
            {
                if (tbp_Audio.Source == null || TBPState == PlaybackState.Stop)
                {
                    return;
                }
            }
            if (TBPState == PlaybackState.Play)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    VelmeRaPlayer.Properties.Resources.tbp_play.Save(ms, Drawing.Imaging.ImageFormat.Png);
                    PlayPauseImage = new WriteableBitmap(BitmapFrame.Create(ms));
                }
            }
            TBPState = PlaybackState.Stop;
            ProgressState = Application.Current.TryFindResource("misstop") as string;
        }

        #endregion "再生状態を制御するメソッド"

        /// <summary>
        /// 1ブロック戻る
        /// </summary>
        public void PreviousBlock()
        {
            // Moves back one block, skipping answer blocks in content files. At block 0 the target
            // of minus one is refused by VelmeRaPlayChange.
            if (tb_File == null && tbcFReader == null)
            {
                return;
            }

            #region 遷移先の番号を指定
            int targetNum = tbp_Plynum - 1;
            if (tbpPlayType == PlayType.TBC)
            {
                BlockCategory category = tbcFReader.GetBlockCategory(tbp_Plynum);
                if (category != BlockCategory.None && (category & BlockCategory.Answer) == BlockCategory.Answer)
                {
                    // targetNum + 1 is the target's 1-based number, matching the NumberList
                    // entries. With the chosen answer [6, 7], index 6 goes back to index 5, but
                    // from index 5 the number 5 is not in the list, so the answer blocks are
                    // skipped and the list is dropped.
                    if (answerBlkList.Count > 0)
                    {
                        if (!answerBlkList.Contains(targetNum + 1))
                        {
                            targetNum = GetPreviousOtherAnswerNum(tbp_Plynum);
                            answerBlkList.Clear();
                        }
                    }
                    else
                    {
                        // Without a chosen answer, the whole run of preceding answer blocks is
                        // skipped.
                        targetNum = GetPreviousOtherAnswerNum(tbp_Plynum);
                    }
                }
                else
                {
                    // Stepping back from a non-answer block into an answer block also skips back
                    // past the whole run of answer blocks.
                    category = tbcFReader.GetBlockCategory(targetNum);
                    if (category != BlockCategory.None && (category & BlockCategory.Answer) == BlockCategory.Answer)
                    {
                        targetNum = GetPreviousOtherAnswerNum(targetNum);
                    }
                }
            }
            #endregion

            VelmeRaPlayChange(targetNum);
        }
        /// <summary>
        /// Walks down from blockNum minus 1 over answer blocks and returns the first other block,
        /// so with answer blocks 3 and 4, a call with 5 returns 2. Index 0 is returned without a
        /// check.
        /// </summary>
        private int GetPreviousOtherAnswerNum(int blockNum)
        {
            int prevNum = blockNum - 1;
            do
            {
                BlockCategory category = tbcFReader.GetBlockCategory(prevNum);
                if (category == BlockCategory.None || (category & BlockCategory.Answer) != BlockCategory.Answer)
                {
                    break;
                }
                prevNum--;
            } while (prevNum > 0);
            return prevNum;
        }

        /// <summary>
        /// 1ブロック進む
        /// </summary>
        public void NextBlock()
        {
            // Moves forward one block. A test block refuses with a message until an answer is
            // chosen, and answer blocks outside the chosen answer are skipped.
            if (tb_File == null && tbcFReader == null)
            {
                return;
            }

            #region 遷移先の番号を指定
            int targetNum = tbp_Plynum + 1;
            if (tbpPlayType == PlayType.TBC)
            {
                BlockCategory category = tbcFReader.GetBlockCategory(tbp_Plynum);
                if (category != BlockCategory.None && (category & BlockCategory.Test) == BlockCategory.Test)
                {
                    ResultText = Application.Current.TryFindResource("misbtest") as string;
                    return;
                }
                if (category != BlockCategory.None && (category & BlockCategory.Answer) == BlockCategory.Answer)
                {
                    if (answerBlkList.Count > 0)
                    {
                        // Same 1-based check as in PreviousBlock. With the chosen answer [6, 7],
                        // index 5 goes on to 6, but from index 6 the number 8 is missing, so the
                        // following answer blocks are skipped and the list is cleared.
                        if (!answerBlkList.Contains(targetNum + 1))
                        {
                            targetNum = GetNextOtherAnswerNum(tbp_Plynum);
                            answerBlkList.Clear();
                        }
                    }
                    else
                    {
                        targetNum = GetNextOtherAnswerNum(tbp_Plynum);
                    }
                }
            }
            #endregion

            VelmeRaPlayChange(targetNum);
        }
        /// <summary>
        /// Walks up from blockNum + 1 over answer blocks and stops at BlockCount at the most, which
        /// VelmeRaPlayChange treats as past the end.
        /// </summary>
        private int GetNextOtherAnswerNum(int blockNum)
        {
            int nextNum = blockNum + 1;
            do
            {
                BlockCategory category = tbcFReader.GetBlockCategory(nextNum);
                if (category == BlockCategory.None || (category & BlockCategory.Answer) != BlockCategory.Answer)
                {
                    break;
                }
                nextNum++;
            } while (nextNum < tbcFReader.BlockCount);
            return nextNum;
        }

        /// <summary>
        /// 先頭ブロックに移動
        /// </summary>
        public void TopBlock()
        {
            // Jumps to block 0 when a file is open. Already at 0, nothing happens, because
            // VelmeRaPlayChange refuses the same number.
            if (tb_File != null || tbcFReader != null)
            {
                VelmeRaPlayChange(0);
            }
        }

        /// <summary>
        /// ループ再生の切り替え
        /// </summary>
        public void LoopBlockSwitch()
        {
            // The loop flag only changes the icon now; it is read the next time a block ends.
            LoopONOFF = !LoopONOFF;
        }

        /// <summary>
        /// XMLファイルにある表示設定を再読み込みするのみ
        /// </summary>
        public void SettingUpdate()
        {
            // Re-reads only the two view settings. A missing value keeps the previous one and
            // shows "misupfailed", while a value that is not a boolean makes Convert.ToBoolean
            // throw.
            bool failed = false;
            string chkstr = string.Empty;
            chkstr = tbp_settings.GetSetting("View", "BGFit", string.Empty);
            if (!string.IsNullOrEmpty(chkstr)) { viewFit = Convert.ToBoolean(chkstr); }
            else { failed = true; }
            chkstr = tbp_settings.GetSetting("View", "Seek", string.Empty);
            if (!string.IsNullOrEmpty(chkstr)) { seekDisplay = Convert.ToBoolean(chkstr); }
            else { failed = true; }

            if (failed)
            {
                SpecialState = Application.Current.TryFindResource("misupfailed") as string;
            }
        }

        /// <summary>
        /// Button press on the player grid: remembers the position and click count for the release
        /// handler.
        /// </summary>
        public void PlayGrid_DragEvent(object sender, MouseButtonEventArgs e)
        {
            pressPoint = e.GetPosition(sender as Grid);
            pressCnt = e.ClickCount;
        }

        /// <summary>
        /// Button release on the player grid maps each mouse button to the gesture stored in the
        /// settings. These settings must hold integers, since Convert.ToInt32 throws
        /// FormatException on the empty default.
        /// </summary>
        public void PlayerGrid_MouseEvent(object sender, MouseButtonEventArgs e)
        {
            // Scribbling and shown answer areas keep the clicks for themselves.
            if (ScribbleChecked || (AnswerCollection != null && AnswerCollection.Count > 0))
            {
                return;
            }
            if (pressChk)
            {
                pressChk = false;
                return;
            }
            switch (e.ChangedButton)
            {
                #region マウスの左ボタン

                case MouseButton.Left:
                    // In full screen, a horizontal swipe navigates and suppresses the click
                    // gestures.
                    if (FullScreenGesture(sender, e))
                    {
                        break;
                    }
                    int gesType = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "LeftS", string.Empty));
                    MouseGesture(gesType);
                    // The release that completes a double-click runs the single-click gesture and
                    // then the double-click one. In a window, pressChk then swallows the following
                    // release.
                    if (e.ClickCount == 2 || pressCnt == 2)
                    {
                        pressCnt = 0;
                        if (PlayerStyle != WindowStyle.None)
                        {
                            pressChk = true;
                        }
                        gesType = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "LeftD", string.Empty));
                        MouseGesture(gesType);
                    }
                    break;

                #endregion // マウスの左ボタン

                #region マウスの中ボタン

                case MouseButton.Middle:
                    int wheelType = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "Wheel", string.Empty));
                    MouseGesture(wheelType);
                    break;

                #endregion // マウスの中ボタン

                #region サイドボタン

                case MouseButton.XButton1:
                    int side4Type = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "Side4Th", string.Empty));
                    MouseGesture(side4Type);
                    break;

                case MouseButton.XButton2:
                    int side5Type = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "Side5Th", string.Empty));
                    MouseGesture(side5Type);
                    break;

                #endregion // サイドボタン

                #region マウスの右ボタン

                case MouseButton.Right:
                    break;

                    #endregion // マウスの右ボタン
            }
        }

        /// <summary>
        /// Swipe in full screen: a horizontal move of at least 30 units between press and release
        /// goes back when dragged right and forward when dragged left. A press at X 400 and a
        /// release at 300 gives NextBlock.
        /// </summary>
        private bool FullScreenGesture(object sender, MouseButtonEventArgs e)
        {
            if (PlayerStyle == WindowStyle.None && e.ChangedButton == MouseButton.Left)
            {
                Point releasePoint = e.GetPosition(sender as Grid);
                if (Math.Abs(pressPoint.X - releasePoint.X) >= 30d)
                {
                    if (pressPoint.X - releasePoint.X < 0d)
                    {
                        PreviousBlock();
                    }
                    else
                    {
                        NextBlock();
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Maps a stored gesture code to its action; unknown codes and GES_NOTHING do nothing.
        /// </summary>
        private void MouseGesture(int gesType)
        {
            switch (gesType)
            {
                case MouseSetting.GES_FULLWIN: FullScreen(); break;
                case MouseSetting.GES_PLAYPAUSE: PlayPause(); break;
                case MouseSetting.GES_STOP: Stop(); break;
                case MouseSetting.GES_NEXTBLOCK: NextBlock(); break;
                case MouseSetting.GES_PREBLOCK: PreviousBlock(); break;
                case MouseSetting.GES_NOTHING:
                default: break;
            }
        }

        #region キャプチャ用メソッド

        /// <summary>
        /// 画面のキャプチャを行う
        /// </summary>
        /// <param name="type">キャプチャの種類</param>
        /// <param name="canvasSize">落書きキャンバスのサイズ</param>
        /// <param name="_capGeometry">範囲指定用のジオメトリ</param>
        /// <returns></returns>
        public bool ScreenCapture(string type, Size canvasSize, CombinedGeometry _capGeometry = null)
        {
            // Pauses the media while dialogs run, and resumes it afterwards if TBPState is still
            // Play. "view" saves the composed image at the background's pixel size, "full"
            // captures capArea, and "rect" only prepares the selection geometry and returns with
            // the media paused.
            bool result = false;
            if (capArea != Rect.Empty)
            {
                if (win8Later)
                {
                    if (tbp_MFPlayer.HasAudio && TBPState == PlaybackState.Play)
                    {
                        SetPause();
                    }
                }
                else
                {
                    if (tbp_Audio.Source != null && TBPState == PlaybackState.Play)
                    {
                        SetPause();
                    }
                }
                SpecialState = Application.Current.TryFindResource("miscapture") as string;
                string savepath = string.Empty;
                switch (type)
                {
                    case "view":
                        bool notCapture;
                        // A view capture is refused when no file is open and for content whose
                        // background is a video; a refusal resumes playback when TBPState is Play.
                        if (tbpPlayType == PlayType.NONE)
                        {
                            notCapture = true;
                        }
                        else if (tbpPlayType == PlayType.TBC)
                        {
                            notCapture = BackgroundMedia.Source != null;
                        }
                        else
                        {
                            notCapture = false;
                        }
                        if (notCapture)
                        {
                            SpecialState = string.Empty;
                            ResultText = Application.Current.TryFindResource("miscapnot") as string;
                            if (TBPState == PlaybackState.Play)
                            {
                                SetPlaying();
                            }
                            return false;
                        }
                        savepath = tbpFileManager.UnpackSave_Dialog(string.Empty);
                        if (!string.IsNullOrEmpty(savepath))
                        {
                            List<BitmapSource> layers = new List<BitmapSource>();
                            layers.Add(BackImage);
                            try
                            {
                                // A layer that does not exist throws here, and the remaining
                                // layers are left out; the background always stays in the list.
                                layers.Add(tbp_ActRTBmp.DrawingBitmap);
                                layers.Add(tbp_AuxRTBmp.DrawingBitmap);
                                layers.Add(tbp_PenRTBmp.DrawingBitmap);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            if (GraffitiStrokes.Count > 0)
                            {
                                // Scribble strokes are rendered from the canvas size to the
                                // background's pixel size before merging.
                                BitmapImage graffiti = tbpWindowManager.RenderExchange(GraffitiStrokes, canvasSize,
                                                                                       new Size(BackImage.PixelWidth, BackImage.PixelHeight));
                                layers.Add(graffiti);
                            }
                            BitmapSource merged = tbpFileManager.BitmapMerge(BackImage.PixelWidth, BackImage.PixelHeight,
                                                                             TBCDrawer.DPI_DEFAULT, layers.ToArray());
                            result = tbpFileManager.OutputImageFile(savepath, merged);
                        }
                        break;

                    case "full":
                        savepath = tbpFileManager.UnpackSave_Dialog(string.Empty);
                        if (!string.IsNullOrEmpty(savepath))
                        {
                            result = tbpWindowManager.WindowCapture(savepath, capArea);
                        }
                        break;

                    case "rect":
                        // Rectangle mode keeps the geometry and sets its full-area part. The
                        // selection comes from the capture path handlers and ends in
                        // RectangleCapture or ResetCapture.
                        if (_capGeometry == null)
                        {
                            return false;
                        }
                        capGeometry = _capGeometry;
                        capGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0, capArea.Width, capArea.Height));
                        return true;
                }
                if (win8Later)
                {
                    if (tbp_MFPlayer.HasAudio && TBPState == PlaybackState.Play)
                    {
                        SetPlaying();
                    }
                }
                else
                {
                    if (tbp_Audio.Source != null && TBPState == PlaybackState.Play)
                    {
                        SetPlaying();
                    }
                }
                // The result message goes to the popup, and on success the saved path goes to
                // SpecialState.
                if (result)
                {
                    SpecialState = (Application.Current.TryFindResource("missave") as string) + savepath;
                    ResultText = Application.Current.TryFindResource("miscapok") as string;
                }
                else
                {
                    ResultText = Application.Current.TryFindResource("miscapng") as string;
                }
            }
            return result;
        }

        /// <summary>
        /// 範囲指定の開始位置を記憶する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool capPath_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Starts a selection: records the start point and captures the mouse, so moves and the
            // release outside the path still arrive.
            System.Windows.Shapes.Path capPath = sender as System.Windows.Shapes.Path;
            if (capPath == null)
            {
                return false;
            }
            capPosition = e.GetPosition(capPath);
            capTrim = true;
            capPath.CaptureMouse();
            return true;
        }

        /// <summary>
        /// 範囲指定中の矩形を描画する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void capPath_MouseMove(object sender, MouseEventArgs e)
        {
            // Follows the drag only while a selection is active, clamping the point to the capture
            // area minus the window frame and caption.
            if (!capTrim)
            {
                return;
            }
            System.Windows.Shapes.Path capPath = sender as System.Windows.Shapes.Path;
            if (capPath != null)
            {
                Point point = e.GetPosition(capPath);
                // Example: a capArea 1000 wide with a 4-unit vertical frame gives a right limit of
                // 992.
                double maxX = capArea.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2d;
                double maxY = capArea.Height - (SystemParameters.CaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight * 2d);
                if (point.X < 0d)
                {
                    point.X = 0d;
                }
                else if (point.X > maxX)
                {
                    point.X = maxX;
                }
                if (point.Y < 0d)
                {
                    point.Y = 0d;
                }
                else if (point.Y > maxY)
                {
                    point.Y = maxY;
                }
                GeometryDrawStroke(point);
            }
        }

        /// <summary>
        /// Builds the selection rectangle for any drag direction: a start of (300, 200) and a point
        /// of (100, 250) give X 100, Y 200, width 200 and height 50.
        /// </summary>
        private void GeometryDrawStroke(Point point)
        {
            double x = Math.Min(capPosition.X, point.X);
            double y = Math.Min(capPosition.Y, point.Y);
            double width = Math.Abs(point.X - capPosition.X);
            double height = Math.Abs(point.Y - capPosition.Y);
            capGeometry.Geometry2 = new RectangleGeometry(new Rect(x, y, width, height));
        }

        /// <summary>
        /// 範囲指定を終了し、開始位置と終了位置を返す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public Point[] capPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the selection with the same clamping as the move handler and returns the start
            // and end points.
            System.Windows.Shapes.Path capPath = sender as System.Windows.Shapes.Path;
            if (capPath == null)
            {
                return null;
            }
            Point point = e.GetPosition(capPath);
            double maxX = capArea.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2d;
            double maxY = capArea.Height - (SystemParameters.CaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight * 2d);
            if (point.X < 0d)
            {
                point.X = 0d;
            }
            else if (point.X > maxX)
            {
                point.X = maxX;
            }
            if (point.Y < 0d)
            {
                point.Y = 0d;
            }
            else if (point.Y > maxY)
            {
                point.Y = maxY;
            }
            capTrim = false;
            capPath.ReleaseMouseCapture();
            return new[] { capPosition, point };
        }

        /// <summary>
        /// 指定された矩形範囲のキャプチャを行う
        /// </summary>
        /// <param name="dnPoint"></param>
        /// <param name="upPoint"></param>
        /// <returns></returns>
        public bool RectangleCapture(Point dnPoint, Point upPoint)
        {
            // Coordinates are truncated to whole units, and a zero width or height cancels the
            // capture.
            int x = (int)Math.Min(dnPoint.X, upPoint.X);
            int y = (int)Math.Min(dnPoint.Y, upPoint.Y);
            int width = (int)Math.Abs(upPoint.X - dnPoint.X);
            int height = (int)Math.Abs(upPoint.Y - dnPoint.Y);
            if (width == 0 || height == 0)
            {
                SpecialState = string.Empty;
                return false;
            }
            string savepath = tbpFileManager.UnpackSave_Dialog(string.Empty);
            if (string.IsNullOrEmpty(savepath))
            {
                SpecialState = string.Empty;
                return false;
            }
            // Returns true whenever a save was attempted, reporting success or failure through
            // ResultText.
            if (tbpWindowManager.WindowCapture(savepath, new Rect(x, y, width, height)))
            {
                SpecialState = (Application.Current.TryFindResource("missave") as string) + savepath;
                ResultText = Application.Current.TryFindResource("miscapok") as string;
            }
            else
            {
                ResultText = Application.Current.TryFindResource("miscapng") as string;
            }
            return true;
        }

        /// <summary>
        /// 範囲指定キャプチャを解除する
        /// </summary>
        public void ResetCapture()
        {
            // Leaves rectangle selection and resumes the media if TBPState is Play.
            capGeometry = null;
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio && TBPState == PlaybackState.Play)
                {
                    SetPlaying();
                }
            }
            else
            {
                if (tbp_Audio.Source != null && TBPState == PlaybackState.Play)
                {
                    SetPlaying();
                }
            }
        }

        /// <summary>
        /// 落書きモードの切り替え
        /// </summary>
        public void ScribbleMode()
        {
            // Turning scribbling on pauses the media and assigns the current pen, size and colour
            // choices again, so their setters reapply the editing mode, cursor and attributes
            // after leaving replaced them.
            if (ScribbleChecked)
            {
                if (win8Later)
                {
                    if (tbp_MFPlayer.HasAudio && TBPState == PlaybackState.Play)
                    {
                        SetPause();
                    }
                }
                else
                {
                    if (tbp_Audio.Source != null && TBPState == PlaybackState.Play)
                    {
                        SetPause();
                    }
                }
                if (PenChecked)
                {
                    PenChecked = true;
                }
                else if (EraserChecked)
                {
                    EraserChecked = true;
                }
                if (SmallChecked)
                {
                    SmallChecked = true;
                }
                else if (MediumChecked)
                {
                    MediumChecked = true;
                }
                else if (LargeChecked)
                {
                    LargeChecked = true;
                }
                if (BlackChecked)
                {
                    BlackChecked = true;
                }
                else if (RedChecked)
                {
                    RedChecked = true;
                }
                else if (BlueChecked)
                {
                    BlueChecked = true;
                }
                else if (GreenChecked)
                {
                    GreenChecked = true;
                }
                else if (YellowChecked)
                {
                    YellowChecked = true;
                }

                SpecialState = Application.Current.TryFindResource("misscribble") as string;
                GraffitiVisible = Visibility.Visible;
            }
            else
            {
                // Turning scribbling off clears the strokes, resets the editing mode, cursor and
                // attributes, and resumes the media if TBPState is Play.
                GraffitiStrokes.Clear();
                GraffitiEdit = InkCanvasEditingMode.None;
                GraffitiCursor = Cursors.Arrow;
                GraffitiDrawing = new DrawingAttributes();
                SpecialState = string.Empty;

                GraffitiVisible = Visibility.Hidden;

                if (win8Later)
                {
                    if (tbp_MFPlayer.HasAudio && TBPState == PlaybackState.Play)
                    {
                        SetPlaying();
                    }
                }
                else
                {
                    if (tbp_Audio.Source != null && TBPState == PlaybackState.Play)
                    {
                        SetPlaying();
                    }
                }
            }
        }
        /// <summary>
        /// In eraser mode, any mouse event on the canvas clears all strokes.
        /// </summary>
        public void GraffitiCanvas_MouseEvent()
        {
            if (EraserChecked)
            {
                GraffitiStrokes.Clear();
            }
        }

        /// <summary>
        /// 埋め込みリソースをフォルダに出力する
        /// </summary>
        /// <param name="type"></param>
        public void ComponentOutput(string type)
        {
            // Exports the embedded resources of the kind named by type ("back", "ctrl", "draw",
            // "sound" or "all") into a folder named after the file inside a chosen directory, then
            // reports one overall result.
            bool backOk, ctrlOk, drawOk, soundOk;
            backOk = ctrlOk = drawOk = soundOk = true;

            switch (tbpPlayType)
            {
                case PlayType.TBO:
                    if (tb_File == null || string.IsNullOrEmpty(tb_File.FilePath))
                    {
                        return;
                    }

                    string tbDir = Path.GetDirectoryName(tb_File.FilePath);
                    string tbNam = Path.GetFileNameWithoutExtension(tb_File.FilePath);
                    string tbdpath = tbpFileManager.UnpackSave_Dialog(tbDir);
                    if (string.IsNullOrEmpty(tbdpath))
                    {
                        return;
                    }

                    tbdpath = Path.Combine(tbdpath, tbNam);

                    if (type == "back" || type == "all")
                    {
                        backOk = tb_File.PutBackgroundResources(tbdpath, false);
                    }
                    // Recordings export no control data, so "ctrl" reports failure and "all"
                    // leaves control data out.
                    if (type == "ctrl")
                    {
                        ctrlOk = false;
                    }
                    if (type == "draw" || type == "all")
                    {
                        drawOk = tb_File.PutDrawingResources(tbdpath, false);
                    }
                    if (type == "sound" || type == "all")
                    {
                        soundOk = tb_File.PutSoundResources(tbdpath, false);
                    }
                    break;

                case PlayType.TBC:
                    if (tbcFReader == null || string.IsNullOrEmpty(tbcFReader.FilePath))
                    {
                        return;
                    }

                    string tbcDir = Path.GetDirectoryName(tbcFReader.FilePath);
                    string tbcNam = Path.GetFileNameWithoutExtension(tbcFReader.FilePath);
                    string tbcpath = tbpFileManager.UnpackSave_Dialog(tbcDir);
                    if (string.IsNullOrEmpty(tbcpath))
                    {
                        return;
                    }

                    tbcpath = Path.Combine(tbcpath, tbcNam);
                    if (!Directory.Exists(tbcpath))
                    {
                        Directory.CreateDirectory(tbcpath);
                    }
                    int max = tbcFReader.BlockCount;
                    List<ResourceName> resourceNames = new List<ResourceName>();
                    for (int i = 0; i < max; i++)
                    {
                        resourceNames.Add(tbcFReader.GetResourceName(i));
                    }
                    if (type == "back" || type == "all")
                    {
                        try
                        {
                            for (int i = 0; i < max; i++)
                            {
                                // Files are named with the 1-based block number in four digits and
                                // the resource name, so block 0 with the background "bg.png" gives
                                // "0001_bg.png".
                                string fileName = string.Format("{0:D4}_{1}", i + 1, resourceNames[i].Background);
                                File.WriteAllBytes(Path.Combine(tbcpath, fileName), tbcFReader.GetBackgroundData(i));
                            }
                        }
                        catch (Exception)
                        {
                            backOk = false;
                        }
                    }
                    // Blocks with no control name are skipped. For each kind, the first exception
                    // stops that kind and marks it failed.
                    if (type == "ctrl" || type == "all")
                    {
                        try
                        {
                            for (int i = 0; i < max; i++)
                            {
                                if (!string.IsNullOrEmpty(resourceNames[i].Control))
                                {
                                    string fileName = string.Format("{0:D4}_{1}", i + 1, resourceNames[i].Control);
                                    File.WriteAllBytes(Path.Combine(tbcpath, fileName), tbcFReader.GetControlData(i));
                                }
                            }
                        }
                        catch (Exception)
                        {
                            ctrlOk = false;
                        }
                    }
                    if (type == "draw" || type == "all")
                    {
                        try
                        {
                            for (int i = 0; i < max; i++)
                            {
                                string fileName = string.Format("{0:D4}_{1}", i + 1, resourceNames[i].Drawing);
                                File.WriteAllBytes(Path.Combine(tbcpath, fileName), tbcFReader.GetDrawingData(i));
                            }
                        }
                        catch (Exception)
                        {
                            drawOk = false;
                        }
                    }
                    if (type == "sound" || type == "all")
                    {
                        try
                        {
                            for (int i = 0; i < max; i++)
                            {
                                string fileName = string.Format("{0:D4}_{1}", i + 1, resourceNames[i].Audio);
                                File.WriteAllBytes(Path.Combine(tbcpath, fileName), tbcFReader.GetAudioData(i));
                            }
                        }
                        catch (Exception)
                        {
                            soundOk = false;
                        }
                    }
                    break;

                case PlayType.NONE:
                    return;
            }
            // Warns if any requested kind failed, otherwise confirms.
            if (backOk && ctrlOk && drawOk && soundOk)
            {
                tbpMessage.ShowMessage(Application.Current.TryFindResource("dresourceok") as string, string.Empty);
            }
            else
            {
                tbpMessage.ShowWarning(Application.Current.TryFindResource("dresourceng") as string, string.Empty);
            }
        }

        #endregion  // キャプチャ用メソッド

        public void HelpShow()
        {
            // Shows a warning when the help file cannot be shown.
            if (!tbpFileManager.HelpFile_Show())
            {
                tbpMessage.ShowWarning(Application.Current.TryFindResource("dnohelp") as string, string.Empty);
            }
        }

        #region "シーク・バー関連メソッド"

        /// <summary>
        /// Returns the time under the pointer as "hh:mm:ss", or empty when no audio is loaded, and
        /// with thumbnails on sets the thumbnail for that position.
        /// </summary>
        public string SeekSlider_ToolPopup(object sender, MouseEventArgs e)
        {
            if (win8Later)
            {
                if (!tbp_MFPlayer.HasAudio)
                {
                    return string.Empty;
                }
            }
            else
            {
                if (tbp_Audio.Source == null)
                {
                    return string.Empty;
                }
            }
            Slider slider = sender as Slider;
            Point point = e.GetPosition(slider);
            if (seekDisplay)
            {
                // The thumbnail index is the pointer's share of the slider width times the count,
                // so X 300 on a 600-wide slider with 12 thumbnails gives 6. The right edge gives
                // the count itself, which the check below rejects.
                int previewIndex = Math.Max((int)(point.X / slider.ActualWidth * seekPrevMax), 0);
                if (previewIndex < seekPrevMax && seekviewList != null && seekviewList.Count > 0 &&
                    seekviewList[previewIndex] != null)
                {
                    // SeekView is set only when the index changes, so moves within one thumbnail's
                    // span leave it alone.
                    if (previewIndex.ToString() != seekPrevNum)
                    {
                        SeekView = seekviewList[previewIndex];
                        seekPrevNum = previewIndex.ToString();
                    }
                }
            }
            else
            {
                if (SeekView != null) { SeekView = null; seekPrevNum = string.Empty; }
            }
            // The track value under the point is read as milliseconds, the unit SeekMaximum and
            // SeekValue use.
            return TimeSpan.FromMilliseconds(
                       (slider.Template.FindName("PART_Track", slider) as Track).ValueFromPoint(point)
                                           ).ToString("hh\\:mm\\:ss");
        }

        /// <summary>
        /// シークバーをドラッグされた際にSeekValueへ変更値を渡す
        /// </summary>
        /// <param name="sender"></param>
        public void SeekSlider_DragStarted(object sender)
        {
            // ドラッグを始めたら　＝＞　一時停止にする
            if (win8Later)
            {
                // Drag start: pauses the media without changing TBPState, marks the drag, and
                // assigns SeekValue again so the setter moves the media to the thumb's position at
                // once.
                if (tbp_MFPlayer.HasAudio)
                {
                    if (TBPState == PlaybackState.Play)
                    {
                        SetPause();
                    }

                    tbp_Seek = true;

                    SeekValue = SeekValue;
                }
            } 
            else
            {
                if (tbp_Audio.Source != null)
                {
                    if (TBPState == PlaybackState.Play)
                    {
                        SetPause();
                    }

                    tbp_Seek = true;

                    SeekValue = SeekValue;
                }
            }
        }

        /// <summary>
        /// シークバーのドラッグ成功時にドラッグを終わる
        /// </summary>
        /// <param name="sender"></param>
        public void SeekSlider_DragCompleted(object sender)
        {
            // Drag end: clears the flag and resumes the media only if TBPState is still Play.
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio)
                {
                    tbp_Seek = false;
                    if (TBPState == PlaybackState.Play)
                    {
                        SetPlaying();
                    }
                }
            }
            else
            {
                if (tbp_Audio.Source != null)
                {
                    tbp_Seek = false;
                    if (TBPState == PlaybackState.Play)
                    {
                        SetPlaying();
                    }
                }
            }
        }

        #endregion "シーク・バー関連メソッド"

        #region "速度制御"

        /// <summary>
        /// 再生速度制御用のスライダーのドラッグ開始
        /// </summary>
        /// <param name="sender"></param>
        public void SpeedSlider_DragStarted(object sender)
        {
            // From here until release, PlaySpeed values are stored without being applied.
            tbp_RateSeek = true;
        }

        /// <summary>
        /// On release, applies the final speed once, if audio is loaded and the rate differs.
        /// </summary>
        public void SpeedSlider_DragCompleted(object sender)
        {
            if (win8Later)
            {
                if (tbp_MFPlayer.HasAudio && tbp_MFPlayer.SpeedRate != PlaySpeed)
                {
                    SetSpeedRate(PlaySpeed);
                }
            }
            else
            {
                if (tbp_Audio.Source != null && tbp_Audio.SpeedRatio != PlaySpeed)
                {
                    SetSpeedRate(PlaySpeed);
                }
            }
            tbp_RateSeek = false;
        }

        /// <summary>
        /// The same rate goes to the audio player and the background video, so both stay in step.
        /// </summary>
        private void SetSpeedRate(double rate)
        {
            if (win8Later)
            {
                tbp_MFPlayer.SpeedRate = rate;
            }
            else
            {
                tbp_Audio.SpeedRatio = rate;
            }
            BackgroundMedia.SpeedRatio = rate;
        }

        #endregion  // "速度制御"

        /// <summary>
        /// Skipped during a drag, so the thumb is not pulled back. SeekValue is written while
        /// tbp_Seek is false, so the setter does not seek.
        /// </summary>
        private void audiotickTimer_Tick(object sender, EventArgs e)
        {
            if (!tbp_Seek)
            {
                TimeSpan ts = win8Later ? tbp_MFPlayer.Position : tbp_Audio.Position;
                SeekValue = ts.TotalMilliseconds;
                CurrentTime = ts.ToString("hh\\:mm\\:ss");
            }
        }

        /// <summary>
        /// Clears both temporary status texts; emptying them also stops the timer.
        /// </summary>
        private void tmpstatetimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            ProgressState = string.Empty;
            SpecialState = string.Empty;
        }

        /// <summary>
        /// Once IsWaiting has stayed true for 20 seconds, the timer stops and an exception is
        /// thrown on the UI thread.
        /// </summary>
        private void WaitTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            throw new Exception("Waiting time out");
        }

        /// <summary>
        /// Empties ResultText, which closes the popup and raises the text change about 100 ms
        /// later.
        /// </summary>
        private void PopupTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            ResultText = string.Empty;
        }

        #endregion  // メソッド
    }
}
