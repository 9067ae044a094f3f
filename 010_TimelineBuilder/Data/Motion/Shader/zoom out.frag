// Placeholder motion "zoom out": the MediaLib stand-in renders it by its name with ffmpeg's zoompan.
