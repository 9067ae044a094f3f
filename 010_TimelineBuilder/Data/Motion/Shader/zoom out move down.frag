// Placeholder motion "zoom out move down": the MediaLib stand-in renders it by its name with ffmpeg's zoompan.
