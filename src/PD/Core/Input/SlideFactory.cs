using System.IO;
using PD.Core.Models;

namespace PD.Core.Input
{
    public interface ISlideFactory
    {
        Slide CreateSlide(string imagePath);
    }

    /// <summary>
    /// Builds the slide for a captured image: untitled, no notes, no annotations.
    /// </summary>
    public class SlideFactory : ISlideFactory
    {
        public Slide CreateSlide(string imagePath)
        {
            if (!File.Exists(imagePath))
                throw new FileNotFoundException("The captured image does not exist.", imagePath);

            return new Slide
            {
                Title = string.Empty,
                Description = string.Empty,
                Image = new SlideImage { Path = imagePath }
            };
        }
    }
}
