// Placeholder motion "zoom in": the MediaLib stand-in renders it by its name with ffmpeg's zoompan.
