# Placeholder transition "dissolve": the MediaLib stand-in renders it by its name with ffmpeg's xfade.
