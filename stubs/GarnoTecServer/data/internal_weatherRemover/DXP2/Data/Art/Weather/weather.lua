-- Sample file of the stand-in server: weather turned off.
weather_enabled = false
