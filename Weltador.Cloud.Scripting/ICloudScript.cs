/*
 * Declares a method that renders an object as script text, given a debug flag.
 */
namespace Weltador.Cloud.Scripting
{
   interface ICloudScript
   {
      string ToScript(bool debugOutput);
   }
}
