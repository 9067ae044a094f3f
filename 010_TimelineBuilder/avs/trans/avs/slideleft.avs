# Placeholder transition "slideleft": the MediaLib stand-in renders it by its name with ffmpeg's xfade.
