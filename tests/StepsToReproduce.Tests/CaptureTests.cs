/*
 * Checks what screen capture and recording publish on the messenger. Each test first calls
 * SetUpCapture, which initialises IoC with a new DependencyResolver and registers a new Messenger
 * and SlideFactory. The test then subscribes lambdas under the message keys, drives
 * ScreenShotCapture or InputCaptureManager directly, and asserts on what those lambdas caught.
 */
using System.Collections.Generic;
using System.IO;
using Bobasoft;
using PD.Core.Capture;
using PD.Core.Input;
using PD.Core.Messaging;
using Xunit;
using static PD.Core.CoreMessages.Models;
using static PD.Core.CoreMessages.Recording;
using static PD.Core.CoreMessages.Screenchots;

namespace StepsToReproduce.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// The registered Messenger is returned so that each test subscribes on the very instance
        /// it registered.
        /// </summary>
        private static IMessenger SetUpCapture()
        {
            IoC.Initialize(new DependencyResolver());
            var messenger = new Messenger();
            IoC.Register<IMessenger>(messenger);
            IoC.Register<ISlideFactory>(new SlideFactory());
            return messenger;
        }

        [Fact]
        public void CapturedFileBecomesANewSlide()
        {
            var messenger = SetUpCapture();
            // GetTempFileName creates an empty file, so the path exists when AddSlide runs;
            // SlideFactoryRefusesAMissingFile shows that a missing path throws. The file is
            // deleted before the asserts, which read only the values the subscriptions caught.
            var file = Path.GetTempFileName();
            NewSlideMessage added = null;
            string captured = null;
            messenger.Subscribe<NewSlideMessage>(this, NewSlide, m => added = m);
            messenger.Subscribe<ScreenshotCapturedMessage>(this, ScreenshotCaptured, m => captured = m.Path);

            new ScreenShotCapture().AddSlide(file);
            File.Delete(file);

            Assert.Equal(file, captured);
            Assert.Equal(file, added.Slide.Image.Path);
            Assert.Equal(string.Empty, added.Slide.Title);
            Assert.Empty(added.Slide.Image.Annotations);
        }

        [Fact]
        public void NoCapturedFileAddsNoSlide()
        {
            var messenger = SetUpCapture();
            var published = 0;
            messenger.Subscribe<NewSlideMessage>(this, NewSlide, m => published++);
            messenger.Subscribe<ScreenshotCapturedMessage>(this, ScreenshotCaptured, m => published++);

            // A null path must publish neither the capture message nor the new-slide message, so
            // the shared counter stays 0.
            new ScreenShotCapture().AddSlide(null);

            Assert.Equal(0, published);
        }

        [Fact]
        public void SlideFactoryRefusesAMissingFile()
        {
            Assert.Throws<FileNotFoundException>(() => new SlideFactory().CreateSlide(Path.Combine(Path.GetTempPath(), "no-such-capture.png")));
        }

        [Fact]
        public void RecordingSessionGoesFromIdleToRecordingAndBackOnce()
        {
            var messenger = SetUpCapture();
            var changes = new List<string>();
            messenger.Subscribe<RecorderStateChangedMessage>(this, RecorderStateChanged, m => changes.Add(m.OldState + ">" + m.NewState));
            var manager = new InputCaptureManager();

            manager.ChangeState(RecorderState.Recording);
            // A repeated start and a repeated stop must publish nothing. One start gives
            // Idle>Recording, and one StopRecording gives two changes, Recording>Stopped and then
            // Stopped>Idle.
            manager.ChangeState(RecorderState.Recording);
            manager.StopRecording();
            manager.StopRecording();

            Assert.Equal(new[] { "Idle>Recording", "Recording>Stopped", "Stopped>Idle" }, changes);
        }
    }
}
