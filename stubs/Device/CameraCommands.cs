// Stand-in for the phone (not an Android API): the camera device command, which gives the phone's
// cameras a picture to see.
using System;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Device
{
    public static class CameraCommands
    {
        /// <summary>
        /// Runs camera; false for any other command. The words may start with the command itself.
        /// </summary>
        public static bool Handle(string command, string[] words)
        {
            if (command != "camera")
                return false;
            var args = words.Length > 0 && words[0] == command ? words.Skip(1).ToArray() : words;
            if (args.Length == 0)
            {
                Console.WriteLine("usage: camera <png file>|scene");
                return true;
            }
            camera(string.Join(" ", args));
            return true;
        }

        /// <summary>
        /// camera &lt;png file&gt;|scene: the cameras see the picture of the file from now on, or
        /// again the generated scene.
        /// </summary>
        static void camera(string picture)
        {
            try
            {
                CameraPicture.ImageFile = picture == "scene" ? null : Path.GetFullPath(picture);
                Console.WriteLine("camera: the cameras see " + (CameraPicture.ImageFile ?? "the scene"));
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("camera: " + e.Message);
            }
        }
    }
}
