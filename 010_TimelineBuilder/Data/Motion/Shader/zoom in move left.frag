// Placeholder motion "zoom in move left": the MediaLib stand-in renders it by its name with ffmpeg's zoompan.
