-- Sample file of the stand-in server: 3D camera settings of the camera mod.
camera_pitch_max = 89
camera_zoom_max = 120
