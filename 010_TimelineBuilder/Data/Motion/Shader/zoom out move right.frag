// Placeholder motion "zoom out move right": the MediaLib stand-in renders it by its name with ffmpeg's zoompan.
