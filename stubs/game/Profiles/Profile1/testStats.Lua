GSGameStats = {
}
