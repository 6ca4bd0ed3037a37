/*
 * Holds a camera's position, angle, zoom and rotation.
 */
namespace Ralvitra.Services.Model
{
    public class CameraSettings
    {
        /// <summary>
        /// Starts from a new Vector3 position, with angle, zoom and rotation all at zero.
        /// </summary>
        public CameraSettings()
        {
            Position = new Vector3();
            Angle = 0;
            Zoom = 0;
            Rotation = 0;
        }

        /// <summary>
        /// Stores the four given values as they are, with no range checks.
        /// </summary>
        public CameraSettings(Vector3 position, float angle, float zoom, float rotation)
        {
            Position = position;
            Angle = angle;
            Zoom = zoom;
            Rotation = rotation;
        }

        public Vector3 Position { get; set; }
        public float Angle { get; set; }
        public float Zoom { get; set; }
        public float Rotation { get; set; }
    }
}
