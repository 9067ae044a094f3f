// Placeholder motion "zoom in move up": the MediaLib stand-in renders it by its name with ffmpeg's zoompan.
